/*
 * Pursues the CurrentTarget left by the flee state, refreshing the NavMesh destination at most
 * every 0.2 seconds. It raises LostInterest when the target is null or farther than
 * LoseInterestRadius.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy.States
{
    public class JellyChaseState : IState
    {
        private readonly JellyEnemy _enemy;
        
        private float _recalculateTimer;

        public event Action LostInterest;
        
        public JellyChaseState(JellyEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Enter()
        {
            _enemy.NetworkAnimator.SetTrigger("ToMove");
            // Starting the timer at zero makes the first Tick set a destination immediately.
            _recalculateTimer = 0f;
        }

        public void Tick()
        {
            if (_enemy.CurrentTarget == null)
            {
                LostInterest?.Invoke();
                return;
            }

            float distanceToPlayer = Vector3.Distance(_enemy.transform.position, _enemy.CurrentTarget.position);
            if (distanceToPlayer > _enemy.LoseInterestRadius)
            {
                // The target is cleared so a later chase cannot resume a stale player.
                _enemy.CurrentTarget = null;
                LostInterest?.Invoke();
                return;
            }
            
            _recalculateTimer -= Time.deltaTime;
            
            if (_recalculateTimer <= 0f)
            {
                _enemy.Agent.SetDestination(_enemy.CurrentTarget.position);
                
                // This throttles repathing; at 60 fps, SetDestination runs about every 12 frames.
                _recalculateTimer = 0.2f;
            }
        }

        public void Exit()
        {
            // ResetPath is needed so the agent stops following the player after the state ends.
            _enemy.Agent.ResetPath();
        }
    }
}
