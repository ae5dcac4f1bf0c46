/*
 * Walks to a random NavMesh point near the enemy. It raises PlayerDetected on seeing a player
 * within FleeRadius, and Performed on arrival or when no point could be found.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;
using UnityEngine.AI;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy.States
{
    public class JellyWanderState : IState
    {
        public event Action Performed;
        public event Action PlayerDetected;
        
        private readonly JellyEnemy _enemy;
        
        public JellyWanderState(JellyEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Enter()
        {
            _enemy.NetworkAnimator.SetTrigger("ToMove");
            FindAndSetNewDestination();
        }

        public void Tick()
        {
            if (_enemy.GetClosestPlayer(_enemy.FleeRadius) != null)
            {
                PlayerDetected?.Invoke();
                return;
            }
            
            // Waiting for pathPending ensures arrival is judged against the newly computed path
            // rather than before it exists.
            if (!_enemy.Agent.pathPending && _enemy.Agent.remainingDistance <= _enemy.Agent.stoppingDistance)
            {
                Performed?.Invoke();
            }
        }

        public void Exit()
        {
            _enemy.Agent.ResetPath();
        }

        private void FindAndSetNewDestination()
        {
            // The random offset is up to WanderRadius, then snapped to the NavMesh within another
            // WanderRadius. With radius 10, the target can be up to about 20 units away.
            if (NavMesh.SamplePosition(UnityEngine.Random.insideUnitSphere * _enemy.WanderRadius + _enemy.transform.position, out var hit, _enemy.WanderRadius, NavMesh.AllAreas))
            {
                _enemy.Agent.SetDestination(hit.position);
            }
            else
            {
                // When no point is found, Performed is raised from inside Enter, which sends the
                // enemy back to idle.
                Performed?.Invoke();
            }
        }
    }
}
