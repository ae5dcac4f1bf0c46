/*
 * Holds the agent still for IdleTime seconds. It raises PlayerDetected as soon as a visible player
 * is within FleeRadius, or Performed when the timer runs out.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy.States
{
    public class JellyIdleState : IState
    {
        private readonly JellyEnemy _enemy;
        
        private float _timer;
        
        public event Action Performed;
        public event Action PlayerDetected;
        
        public JellyIdleState(JellyEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Enter()
        {
            _enemy.NetworkAnimator.SetTrigger("ToIdle");
            _timer = _enemy.IdleTime;
            // Stopped on entry and released in Exit, so the next state's movement is not blocked.
            _enemy.Agent.isStopped = true;
        }

        public void Tick()
        {
            // A Transform converts to false when null, so this tests whether any visible player
            // was found.
            if (_enemy.GetClosestPlayer(_enemy.FleeRadius))
            {
                PlayerDetected?.Invoke();
                return;
            }
            
            _timer -= Time.deltaTime;

            if (_timer <= 0)
            {
                Performed?.Invoke();
            }
        }

        public void Exit()
        {
            _enemy.Agent.isStopped = false;
        }
    }
}
