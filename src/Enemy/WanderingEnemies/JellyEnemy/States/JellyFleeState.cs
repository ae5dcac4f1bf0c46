/*
 * Runs away from the nearest visible player. On entry it picks a short step away from that player.
 * Each tick it rechecks for a player within FleeRadius. No player raises Escaped. A player inside
 * PanicRadius, or a flee lasting MaxFleeTime, is stored as CurrentTarget and raises TriggerChase.
 * Otherwise the flee step is recomputed every 0.2 seconds.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;
using UnityEngine.AI;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy.States
{
    public class JellyFleeState : IState
    {
        private readonly JellyEnemy _enemy;
        
        private float _fleeTimer;
        private float _recalculateTimer;

        public event Action Escaped;
        public event Action TriggerChase;
        
        public JellyFleeState(JellyEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Enter()
        {
            _enemy.NetworkAnimator.SetTrigger("ToMove");
            // Resetting the timers gives every flee the full MaxFleeTime. Because the recalculate
            // timer starts at zero, the first Tick also refreshes the path.
            _fleeTimer = 0f;
            _recalculateTimer = 0f;
            CalculateFleePath();
        }

        public void Tick()
        {
            _fleeTimer += Time.deltaTime;
            _recalculateTimer -= Time.deltaTime;
            
            Transform closestPlayer = _enemy.GetClosestPlayer(_enemy.FleeRadius);

            if (closestPlayer == null)
            {
                Escaped?.Invoke();
                return;
            }
            
            float distanceToPlayer = Vector3.Distance(_enemy.transform.position, closestPlayer.position);

            // For example, with MaxFleeTime 5, a player still seen 10 units away after 5 seconds
            // turns the flee into a chase.
            if (distanceToPlayer <= _enemy.PanicRadius || _fleeTimer >= _enemy.MaxFleeTime)
            {
                _enemy.CurrentTarget = closestPlayer;
                TriggerChase?.Invoke();
            }
            else
            {
                if (_recalculateTimer <= 0f)
                {
                    CalculateFleePath(closestPlayer);
                    _recalculateTimer = 0.2f; 
                }
            }
        }

        public void Exit()
        {
            _enemy.Agent.ResetPath();
        }
        
        /// <summary>
        /// Enter calls this with no player, so it looks one up itself and does nothing if none is
        /// visible.
        /// </summary>
        private void CalculateFleePath(Transform player = null)
        {
            if (player == null)
                player = _enemy.GetClosestPlayer(_enemy.FleeRadius);

            if (player == null)
                return;

            Vector3 directionAwayFromPlayer = (_enemy.transform.position - player.position).normalized;
            // Flattening keeps the candidate directions horizontal when rotated about the Y axis.
            directionAwayFromPlayer.y = 0;

            // Candidates go from straight away from the player out to ±135 degrees; the direction
            // toward the player (180) is never tried.
            float[] angles = { 0f, 45f, -45f, 90f, -90f, 135f, -135f };

            // The step is only 1 unit long, so fleeing relies on the 0.2-second recalculation to
            // keep moving.
            float testDistance = 1.0f;
            NavMeshPath path = new NavMeshPath();

            foreach (float angle in angles)
            {
                Vector3 testDirection = Quaternion.Euler(0, angle, 0) * directionAwayFromPlayer;
                Vector3 testDestination = _enemy.transform.position + testDirection * testDistance;

                // Each candidate is snapped to the NavMesh within 3 units before being tested.
                if (NavMesh.SamplePosition(testDestination, out var navHit, 3f, NavMesh.AllAreas))
                {
                    _enemy.Agent.CalculatePath(navHit.position, path);

                    // Only a complete path is accepted. If no candidate qualifies, the agent's
                    // destination is left unchanged.
                    if (path.status == NavMeshPathStatus.PathComplete)
                    {
                        _enemy.Agent.SetDestination(navHit.position);
                        break;
                    }
                }
            }
        }
    }
}
