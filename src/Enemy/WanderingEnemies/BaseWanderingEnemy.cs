/*
 * Adds a NavMeshAgent and an idle duration to the networked enemy. Only the server drives the
 * agent, so pure clients disable it on start.
 */
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;
using UnityEngine.AI;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies
{
    public abstract class BaseWanderingEnemy : BaseNetworkEnemy
    {
        public NavMeshAgent Agent => _agent;
        [SerializeField] private NavMeshAgent _agent;

        [SerializeField] private float _idleTime = 3f;
        public float IdleTime => _idleTime;

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            // A host is both server and client, so it keeps the agent enabled.
            if (isServer)
                return;

            _agent.enabled = false;
        }
    }
}
