/*
 * Leap attack: over 0.4 seconds the crawler is lerped from where it stood on entry toward the
 * target's current position while spinning, and then it asks the enemy to attach to the target.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy.States
{
    public class CrawlerAttackState : IState
    {
        private readonly CrawlerEnemy _enemy;
        private Transform _target;

        private Vector3 _startPosition;
        private float _jumpProgress;
        private readonly float _jumpDuration = 0.4f;

        public event Action OnTargetLost;

        public CrawlerAttackState(CrawlerEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Setup(Transform target)
        {
            _target = target;
        }

        public void Enter()
        {
            _jumpProgress = 0f;
            _startPosition = _enemy.transform.position;
        }

        public void Tick()
        {
            // A destroyed or disconnected target ends the leap.
            if (_target == null)
            {
                OnTargetLost?.Invoke();
                return;
            }

            // Progress reaches 1 after 0.4 s; at 60 fps each frame adds about 0.042, so the leap
            // takes about 24 frames.
            _jumpProgress += Time.deltaTime / _jumpDuration;
            _enemy.transform.position = Vector3.Lerp(_startPosition, _target.position, _jumpProgress);
            _enemy.transform.Rotate(1500f * Time.deltaTime, 0, 0);

            // Lerp clamps progress past 1, so a target without a NetworkIdentity keeps the crawler
            // on it, spinning.
            if (_jumpProgress >= 1f && _target.TryGetComponent(out NetworkIdentity targetIdentity))
            {
                _enemy.ExecuteAttackAndDestroy(targetIdentity);
            }
        }
    }
}
