/*
 * Crawls the enemy forward along walls, floors and ceilings for _moveDuration seconds, then raises
 * Performed; a visible target while off cooldown raises OnTargetFound instead. Each frame Crawl
 * probes ahead and then below for a surface, eases the up axis and position onto it, and starts
 * random yaw turns when the surface tilts.
 */
using System;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy.States
{
    public class CrawlerMoveState : IState
    {
        private readonly CrawlerEnemy _enemy;
        /// <summary>
        /// Smoothed surface normal carried between frames; it starts from the crawler's current up
        /// on entry.
        /// </summary>
        private Vector3 _currentNormal;

        /// <summary>
        /// Remaining yaw in degrees; a new random turn is picked only once this is near zero.
        /// </summary>
        private float _yawToTurn;
        private float _maxTurnAngle;
        private float _turnSpeed;

        private float _moveTimer;
        private float _moveDuration;
        private readonly float _frontCheckDistance = 0.3f;
        private readonly float _surfaceOffset = 0.1f;

        public event Action<Transform> OnTargetFound;
        public event Action Performed;

        public CrawlerMoveState(CrawlerEnemy enemy, float maxTurnAngle, float turnSpeed, float moveDuration)
        {
            _enemy = enemy;
            _maxTurnAngle = maxTurnAngle;
            _turnSpeed = turnSpeed;
            _moveDuration = moveDuration;
        }

        public void Enter()
        {
            _currentNormal = _enemy.transform.up;
            _yawToTurn = 0f;
            _moveTimer = 0f;

            _enemy.NetworkAnimator.SetTrigger("ToMove");
        }

        public void Tick()
        {
            Transform target = _enemy.GetClosestVisibleTarget();
            if (target && !_enemy.IsOnCooldown)
            {
                OnTargetFound?.Invoke(target);
                return;
            }

            _moveTimer += Time.deltaTime;
            if (_moveTimer >= _moveDuration)
            {
                Performed?.Invoke();
                return;
            }

            Crawl();
        }

        private void Crawl()
        {
            Transform t = _enemy.transform;
            float moveStep = _enemy.CrawlSpeed * Time.deltaTime;
            Vector3 calculatedNormal = _currentNormal;
            Vector3 calculatedPosition = t.position;
            bool hitSurface = false;

            var physicsScene = _enemy.gameObject.scene.GetPhysicsScene();
            // The forward probe sits 0.2 above the body to catch a wall ahead; the down probe
            // starts 0.5 up and is 2 long, so it reaches 1.5 below the crawler.
            Vector3 frontOrigin = t.position + t.up * 0.2f;
            Vector3 downOrigin = t.position + t.up * 0.5f;

            // A wall ahead takes priority over the floor, which lets the crawler climb onto it;
            // the resting point is offset 0.1 along the hit normal.
            if (physicsScene.Raycast(frontOrigin, t.forward, out RaycastHit hitHorizontal, _frontCheckDistance,
                    _enemy.SurfaceLayer))
            {
                calculatedNormal = hitHorizontal.normal;
                calculatedPosition = hitHorizontal.point + calculatedNormal * _surfaceOffset;
                hitSurface = true;
            }
            else if (physicsScene.Raycast(downOrigin, -t.up, out RaycastHit hitDown, 2f, _enemy.SurfaceLayer))
            {
                calculatedNormal = hitDown.normal;
                calculatedPosition = hitDown.point + calculatedNormal * _surfaceOffset;
                hitSurface = true;
            }

            if (hitSurface)
            {
                // Factor 15 per second: at 60 fps each frame closes a quarter of the remaining gap
                // to the new normal, rotation and point.
                _currentNormal = Vector3.Lerp(_currentNormal, calculatedNormal, Time.deltaTime * 15f).normalized;
                AlignToSurface(t, _currentNormal);

                t.position = Vector3.Lerp(t.position, calculatedPosition, Time.deltaTime * 15f);

                // A surface more than 2 degrees off the current up, such as a wall being climbed,
                // starts a random turn if none is pending.
                if (Vector3.Angle(t.up, calculatedNormal) > 2f && Mathf.Abs(_yawToTurn) < 0.1f)
                {
                    _yawToTurn = UnityEngine.Random.Range(-_maxTurnAngle, _maxTurnAngle);
                }
            }
            else
            {
                // With no surface, the crawler pitches forward in place at _turnSpeed degrees per
                // second until a probe hits something.
                t.Rotate(_turnSpeed * Time.deltaTime, 0, 0);
                moveStep = 0f;
            }

            if (Mathf.Abs(_yawToTurn) > 0.1f)
            {
                // The step keeps the sign of the remaining yaw and is capped at _turnSpeed per
                // second: 30 degrees left at 180/s and 60 fps turns 3 per frame for 10 frames.
                float turnStep = Mathf.Sign(_yawToTurn) * Mathf.Min(Mathf.Abs(_yawToTurn), _turnSpeed * Time.deltaTime);
                t.Rotate(0, turnStep, 0);
                _yawToTurn -= turnStep;
            }

            // Forward motion comes last, so it follows the facing updated above.
            t.position += t.forward * moveStep;
        }

        private void AlignToSurface(Transform t, Vector3 normal)
        {
            Quaternion targetRot = Quaternion.FromToRotation(t.up, normal) * t.rotation;
            t.rotation = Quaternion.Slerp(t.rotation, targetRot, Time.deltaTime * 15f);
        }
    }
}
