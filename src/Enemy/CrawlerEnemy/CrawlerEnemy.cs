/*
 * A free-roaming crawler simulated on the server, whose behaviour is a state machine that cycles
 * between idle and move, with an optional opening jump-off and a leaping attack. Trigger enter and
 * exit events on player layers keep a list of nearby player transforms. The idle and move states
 * query GetClosestVisibleTarget every tick and switch to attack once the cooldown has run out. A
 * finished attack replaces this object with an AttachedCrawlerEnemy owned by the victim's
 * connection. The cooldown counts down in Update and is set by InitializeJumpOff when an attached
 * crawler drops off a player.
 */
using System.Collections.Generic;
using Game.Infrastructure.Core.Enemy.CrawlerEnemy.States;
using Game.Infrastructure.Core.StateMachine;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.CrawlerEnemy
{
    [RequireComponent(typeof(Collider))]
    public class CrawlerEnemy : BaseNetworkEnemy
    {
        [SerializeField] private float _crawlSpeed;
        /// <summary>
        /// The random yaw chosen in the move state lies within plus or minus this many degrees.
        /// </summary>
        [SerializeField] private float _maxTurnAngle = 45f;
        /// <summary>
        /// Degrees per second, used both for yaw turns and for pitching forward when no surface
        /// lies below.
        /// </summary>
        [SerializeField] private float _turnSpeed = 180f;
        [SerializeField] private float _idleDuration = 3f;
        [SerializeField] private float _moveDuration = 7f;
        [SerializeField] private LayerMask _surfaceLayer;
        [SerializeField] private LayerMask _playerLayer;

        [Header("Crawler prefabs")]
        [SerializeField] private GameObject _thirdPersonAttachedPrefab;

        /// <summary>
        /// Player transforms inside the trigger; entering rejects duplicates, and destroyed entries
        /// are pruned at search time.
        /// </summary>
        private readonly List<Transform> _potentialTargets = new();
        /// <summary>
        /// Seconds left before the idle and move states may attack; zero or below means ready.
        /// </summary>
        private float _currentAttackCooldown;

        /// <summary>
        /// Set only by InitializeJumpOff; AddStates reads it to choose the starting state.
        /// </summary>
        private bool _startWithJumpOff;
        private Vector3 _jumpOffTargetPos;
        private Vector3 _jumpOffNormal;

        public bool IsOnCooldown => _currentAttackCooldown > 0f;
        public float CrawlSpeed => _crawlSpeed;
        public LayerMask SurfaceLayer => _surfaceLayer;

        /// <summary>
        /// Takes effect only if called before AddStates builds the state machine;
        /// AttachedCrawlerEnemy calls it right after Instantiate.
        /// </summary>
        public void InitializeJumpOff(Vector3 targetPos, Vector3 targetNormal, float cooldown)
        {
            _currentAttackCooldown = cooldown;
            _startWithJumpOff = true;
            _jumpOffTargetPos = targetPos;
            _jumpOffNormal = targetNormal;
        }

        protected override void AddStates()
        {
            CrawlerMoveState moveState = new CrawlerMoveState(this, _maxTurnAngle, _turnSpeed, _moveDuration);
            CrawlerIdleState idleState = new CrawlerIdleState(this, _idleDuration);
            CrawlerJumpOffState jumpOffState = new CrawlerJumpOffState(this);
            CrawlerAttackState attackState = new CrawlerAttackState(this);

            // Whichever state starts, the other opening state is added too, so all four states are
            // registered on both paths.
            if (_startWithJumpOff)
            {
                jumpOffState.Setup(_jumpOffTargetPos, _jumpOffNormal);
                _stateMachine = new StateMachine<IState>(jumpOffState);
                _stateMachine.AddState(idleState);
            }
            else
            {
                _stateMachine = new StateMachine<IState>(idleState);
                _stateMachine.AddState(jumpOffState);
            }

            _stateMachine.AddState(moveState);
            _stateMachine.AddState(attackState);
        }

        /// <summary>
        /// A finished jump-off or a lost target leads to idle, idle and move alternate on their
        /// timers, and a target found in either one is handed to attack before entering it. This
        /// requires AddStates to have registered all four states.
        /// </summary>
        protected override void Subscribe()
        {
            CrawlerIdleState idleState = _stateMachine.GetState<CrawlerIdleState>();
            CrawlerMoveState moveState = _stateMachine.GetState<CrawlerMoveState>();
            CrawlerJumpOffState jumpOffState = _stateMachine.GetState<CrawlerJumpOffState>();
            CrawlerAttackState attackState = _stateMachine.GetState<CrawlerAttackState>();

            jumpOffState.OnJumpPerformed += () => _stateMachine.SetState<CrawlerIdleState>();
            attackState.OnTargetLost += () => _stateMachine.SetState<CrawlerIdleState>();
            
            idleState.Performed += () => _stateMachine.SetState<CrawlerMoveState>();
            moveState.Performed += () => _stateMachine.SetState<CrawlerIdleState>();

            idleState.OnTargetFound += target =>
            {
                attackState.Setup(target);
                _stateMachine.SetState<CrawlerAttackState>();
            };
            
            moveState.OnTargetFound += target =>
            {
                attackState.Setup(target);
                _stateMachine.SetState<CrawlerAttackState>();
            };
        }
        
        public override void OnStopServer()
        {
            base.OnStopServer();
            
            if (_stateMachine == null)
                return;

            _stateMachine.GetState<CrawlerJumpOffState>().OnJumpPerformed -= null; 
            _stateMachine.GetState<CrawlerIdleState>().OnTargetFound -= null;
        }

        [ServerCallback]
        protected override void Update()
        {
            if (!NetworkServer.active)
                return;

            base.Update();
            
            // The countdown runs only while the value is positive, so it stops at or just below
            // zero.
            if (IsOnCooldown)
                _currentAttackCooldown -= Time.deltaTime;
        }

        [ServerCallback]
        private void OnTriggerEnter(Collider other)
        {
            if (!NetworkServer.active)
                return;

            // Layer bit test: a collider on layer 8 gives bit 256, which must be set in
            // _playerLayer.
            if (((1 << other.gameObject.layer) & _playerLayer) == 0)
                return;

            if (_potentialTargets.Contains(other.transform))
                return;

            _potentialTargets.Add(other.transform);
        }

        [ServerCallback]
        private void OnTriggerExit(Collider other)
        {
            if (!NetworkServer.active)
                return;

            if (((1 << other.gameObject.layer) & _playerLayer) == 0)
                return;

            // Removing a transform that was never added changes nothing.
            _potentialTargets.Remove(other.transform);
        }

        /// <summary>
        /// Spawns the attached crawler at the target and sets Victim before Spawn so the value goes
        /// out with the spawn data. It then gives ownership to the target's client connection and
        /// destroys this free crawler.
        /// </summary>
        [Server]
        public void ExecuteAttackAndDestroy(NetworkIdentity targetIdentity)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void Game.Infrastructure.Core.Enemy.CrawlerEnemy.CrawlerEnemy::ExecuteAttackAndDestroy(Mirror.NetworkIdentity)' called when server was not active");
                return;
            }

            GameObject attachedObj = Instantiate(_thirdPersonAttachedPrefab, targetIdentity.transform.position,
                targetIdentity.transform.rotation);

            if (attachedObj.TryGetComponent(out AttachedCrawlerEnemy attached))
            {
                attached.Victim = targetIdentity;
            }

            NetworkServer.Spawn(attachedObj, targetIdentity.connectionToClient);
            NetworkServer.Destroy(gameObject);
        }

        /// <summary>
        /// Prunes destroyed targets and returns null if none remain. Otherwise it keeps the nearest
        /// target with no surface-layer collider on the line to it. Example: a blocked target at 3
        /// leaves the best at infinity, so a clear one at 5 is chosen.
        /// </summary>
        public Transform GetClosestVisibleTarget()
        {
            _potentialTargets.RemoveAll(t => t == null);

            if (_potentialTargets.Count == 0)
                return null;

            Transform closestVisible = null;
            float minDistanceSqr = Mathf.Infinity;
            Vector3 origin = transform.position;

            foreach (Transform target in _potentialTargets)
            {
                Vector3 dirToTarget = target.position - origin;
                float distSqr = dirToTarget.sqrMagnitude;

                // A target no nearer than the current best is skipped before any raycast is spent
                // on it.
                if (distSqr >= minDistanceSqr)
                    continue;

                // The ray stops at the target's distance, so surfaces behind the player do not
                // block it.
                float dist = Mathf.Sqrt(distSqr);
                if (!Physics.Raycast(origin, dirToTarget, dist, _surfaceLayer))
                {
                    minDistanceSqr = distSqr;
                    closestVisible = target;
                }
            }

            return closestVisible;
        }
    }
}
