/*
 * A timid wandering enemy. Idle and wander alternate until a visible player comes within the flee
 * radius. Fleeing turns into chasing if the player gets inside the panic radius or the flee lasts
 * too long. Chasing ends when the target is gone or beyond the lose-interest radius. AddStates
 * creates the four states with idle as the start state, and Subscribe routes each state event to
 * SetState. The states poll GetClosestPlayer every tick. CurrentTarget is written by the flee
 * state and read and cleared by the chase state.
 */
using Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy.States;
using Game.Infrastructure.Core.StateMachine;
using UnityEngine;

namespace Game.Infrastructure.Core.Enemy.WanderingEnemies.JellyEnemy
{
    public class JellyEnemy : BaseWanderingEnemy
    {
        [SerializeField] private float _wanderRadius = 10f;
        [SerializeField] private float _fleeRadius = 12f;
        [SerializeField] private float _panicRadius = 4f;
        [SerializeField] private float _loseInterestRadius = 25f;
        [SerializeField] private float _maxFleeTime = 5f;
        [SerializeField] private LayerMask _playerLayer;
        [SerializeField] private LayerMask _obstacleLayer;
        public float WanderRadius => _wanderRadius;
        public float FleeRadius => _fleeRadius;
        public float PanicRadius => _panicRadius;
        public float LoseInterestRadius => _loseInterestRadius;
        public float MaxFleeTime => _maxFleeTime;
        public LayerMask PlayerLayer => _playerLayer;
        public Transform CurrentTarget { get; set; }
        /// <summary>
        /// The non-allocating overlap fills at most 4 entries, so any further players in range are
        /// ignored.
        /// </summary>
        private Collider[] _detectionResults = new Collider[4];
        protected override void AddStates()
        {
            var idleState = new JellyIdleState(this);
            var wanderState = new JellyWanderState(this);
            var fleeState = new JellyFleeState(this);
            var chaseState = new JellyChaseState(this);
            
            // Idle is the initial state.
            _stateMachine = new StateMachine<IState>(idleState);
            _stateMachine.AddState<JellyWanderState>(wanderState);
            _stateMachine.AddState<JellyFleeState>(fleeState);
            _stateMachine.AddState<JellyChaseState>(chaseState);
        }
        
        protected override void Subscribe()
        {
            var idleState = _stateMachine.GetState<JellyIdleState>();
            var wanderState = _stateMachine.GetState<JellyWanderState>();
            var fleeState = _stateMachine.GetState<JellyFleeState>();
            var chaseState = _stateMachine.GetState<JellyChaseState>();

            idleState.Performed += () => _stateMachine.SetState<JellyWanderState>();
            wanderState.Performed += () => _stateMachine.SetState<JellyIdleState>();

            // Detection from idle or wander always goes to flee, never straight to chase.
            idleState.PlayerDetected += () => _stateMachine.SetState<JellyFleeState>();
            wanderState.PlayerDetected += () => _stateMachine.SetState<JellyFleeState>();

            fleeState.Escaped += () => _stateMachine.SetState<JellyIdleState>();
            fleeState.TriggerChase += () => _stateMachine.SetState<JellyChaseState>();

            // Chase always falls back to idle, so a fresh detection has to pass through flee
            // again.
            chaseState.LostInterest += () => _stateMachine.SetState<JellyIdleState>();
        }
        
        /// <summary>
        /// Returns the nearest player collider within radius whose straight line from this enemy is
        /// not blocked by _obstacleLayer, or null if there is none.
        /// </summary>
        public Transform GetClosestPlayer(float radius)
        {
            // Queries the physics scene of this object's own scene, so only players in that scene
            // are found.
            var physicsScene = gameObject.scene.GetPhysicsScene();
            int hitCount = physicsScene.OverlapSphere(
                transform.position,
                radius,
                _detectionResults,
                _playerLayer,
                QueryTriggerInteraction.Ignore
            );

            Transform closestVisiblePlayer = null;
            float closestDistance = float.MaxValue;

            for (int i = 0; i < hitCount; i++)
            {
                Transform player = _detectionResults[i].transform;
                Vector3 directionToPlayer = (player.position - transform.position).normalized;
                float distanceToPlayer = Vector3.Distance(transform.position, player.position);
                
                // The ray runs exactly to the player's distance, so any obstacle in between hides
                // that player. For example, with players at 3 (blocked) and 6 (clear), the one at
                // 6 is returned.
                if(!physicsScene.Raycast(
                    transform.position, 
                    directionToPlayer, 
                    out _, 
                    distanceToPlayer, 
                    _obstacleLayer, 
                    QueryTriggerInteraction.UseGlobal) 
                   && distanceToPlayer < closestDistance)
                {
                    closestDistance = distanceToPlayer;
                    closestVisiblePlayer = player;
                }
            }

            return closestVisiblePlayer;
        }

        /// <summary>
        /// Editor view of the flee (green), panic (red) and lose-interest (yellow) radii.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, _fleeRadius);

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, _panicRadius);

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, _loseInterestRadius);
        }
    }
}
