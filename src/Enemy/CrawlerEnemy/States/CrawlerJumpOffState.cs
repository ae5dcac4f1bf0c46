/*
 * Carries a crawler that dropped off a player to the surface point found by the raycasts. Over 0.5
 * seconds it blends the position and tilts the crawler's up axis onto the surface normal, then
 * raises OnJumpPerformed.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy.States
{
    public class CrawlerJumpOffState : IState
    {
        private readonly CrawlerEnemy _enemy;

        private Vector3 _startPosition;
        private Quaternion _startRotation;
        private Vector3 _targetPosition;
        private Vector3 _targetNormal;
        /// <summary>
        /// Starts at zero and is never reset, so the jump plays once for each crawler.
        /// </summary>
        private float _jumpProgress;
        private readonly float _jumpDuration = 0.5f;

        public event Action OnJumpPerformed;

        public CrawlerJumpOffState(CrawlerEnemy enemy)
        {
            _enemy = enemy;
        }

        public void Setup(Vector3 targetPos, Vector3 targetNormal)
        {
            _targetPosition = targetPos;
            _targetNormal = targetNormal;
        }

        public void Enter()
        {
            _startPosition = _enemy.transform.position;
            _startRotation = _enemy.transform.rotation;
        }

        public void Tick()
        {
            // Only the server moves the crawler here.
            if (!NetworkServer.active)
                return;

            _jumpProgress += Time.deltaTime / _jumpDuration;

            _enemy.transform.position = Vector3.Lerp(_startPosition, _targetPosition, _jumpProgress);

            // From the up it started with, so the target rotation stays put as the crawler turns.
            Quaternion rotationDelta = Quaternion.FromToRotation(_startRotation * Vector3.up, _targetNormal);
            // The delta is applied on the left, which rotates in world space: with a start up of
            // world up and a normal along +X, the crawler tilts 90 degrees toward +X.
            Quaternion targetRotation = rotationDelta * _startRotation;
            _enemy.transform.rotation = Quaternion.Slerp(_startRotation, targetRotation, _jumpProgress);

            if (_jumpProgress >= 1f)
            {
                OnJumpPerformed?.Invoke();
            }
        }
    }
}
