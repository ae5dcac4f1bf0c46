/*
 * Waits in place for _idleDuration seconds and then raises Performed; each tick first looks for a
 * visible target and raises OnTargetFound instead once the enemy is off cooldown.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy.States
{
    public class CrawlerIdleState : IState
    {
        private readonly CrawlerEnemy _enemy;
        private float _idleTimer;
        private readonly float _idleDuration;

        public event Action<Transform> OnTargetFound;
        public event Action Performed;

        public CrawlerIdleState(CrawlerEnemy enemy, float idleDuration)
        {
            _enemy = enemy;
            _idleDuration = idleDuration;
        }

        /// <summary>
        /// The timer resets on every entry, so each idle period runs its full length.
        /// </summary>
        public void Enter()
        {
            _idleTimer = 0f;
            _enemy.NetworkAnimator.SetTrigger("ToIdle");
        }

        public void Tick()
        {
            Transform target = _enemy.GetClosestVisibleTarget();
            // A target seen during cooldown is ignored, and the timer keeps running.
            if (target != null && !_enemy.IsOnCooldown)
            {
                OnTargetFound?.Invoke(target);
                return;
            }

            _idleTimer += Time.deltaTime;
            if (_idleTimer >= _idleDuration)
            {
                Performed?.Invoke();
            }
        }
    }
}
