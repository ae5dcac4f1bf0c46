/*
 * Toggles gravity on a physics item on the server. Each FixedUpdate it checks for overlap with an
 * enabled GravityZone, turning gravity on inside one and off outside. On the switch it swaps
 * damping values, and losing gravity adds a small random upward push. SetForcedZeroGravity stacks
 * requests in a counter; while the counter is above zero, the zone check is skipped and gravity
 * stays off. OnStartServer caches the rigidbody, WorldItem and default damping that the other
 * methods use. The grabbed flag is a SyncVar whose hook shows or hides the VFX object when the
 * value changes.
 */
using System;
using Game.Infrastructure.Core.Interactions.World;
using Game.Infrastructure.Core.Space;
using Mirror;
using UnityEngine;

namespace Game.Infrastructure.Core.Gravity
{
    [RequireComponent(typeof(Rigidbody))]
    public class ItemGravityStateTrigger : NetworkBehaviour, IGravityAffectable
    {
        [SerializeField] private GameObject _grabbedVfx;
        [SerializeField] private float _zeroGravityDrag = 0.5f;
        [SerializeField] private float _zeroGravityAngularDrag = 0.5f;

        [SyncVar(hook = nameof(OnGrabbedStateChanged))]
        private bool _isGrabbedByGun = false;
        /// <summary>
        /// This counts outstanding zero-gravity requests; for example, two enables and one disable
        /// leave 1, so gravity stays off.
        /// </summary>
        private int _forcedModifiers = 0;
        private bool IsForcedZeroGravity => _forcedModifiers > 0;

        private Rigidbody _rigidbody;
        private WorldItem _worldItem;
        private Collider[] _colliders;

        private float _defaultDrag;
        private float _defaultAngularDrag;
        private bool _hasGravity;

        /// <summary>
        /// Unity's overloaded comparison makes a destroyed component equal null, so this reports
        /// false once the item is destroyed.
        /// </summary>
        public bool IsAlive()
        {
            return this != null && gameObject != null;
        }
        
        public override void OnStartServer()
        {
            if (!isServer)
                return;

            _worldItem = GetComponent<WorldItem>();
            _rigidbody = GetComponent<Rigidbody>();
            // The overlap buffer holds 10 entries, and further colliders are ignored.
            _colliders = new Collider[10];

            _defaultDrag = _rigidbody.linearDamping;
            _defaultAngularDrag = _rigidbody.angularDamping;
            // Seeding _hasGravity from the rigidbody means the first UpdateGravityState call only
            // acts on a real change.
            _hasGravity = _rigidbody.useGravity;
        }

        public void SetForcedZeroGravity(bool enable)
        {
            if (enable)
                _forcedModifiers++;
            else
                _forcedModifiers = Mathf.Max(0, _forcedModifiers - 1);

            // Waking the body makes it react at once to the changed gravity.
            if (_rigidbody != null && _rigidbody.IsSleeping())
                _rigidbody.WakeUp();
            
            // While forced this passes false. When the counter drops to zero it passes true, and
            // the next FixedUpdate re-derives the state from zones.
            UpdateGravityState(!IsForcedZeroGravity);
        }

        [ServerCallback]
        private void FixedUpdate()
        {
            if (!isServer)
                return;

            if (IsForcedZeroGravity)
                return;

            var physicsScene = gameObject.scene.GetPhysicsScene();

            // The box uses the item collider's bounds extents with no rotation, checks all layers
            // and includes trigger colliders.
            int hitCount = physicsScene.OverlapBox(
                transform.position,
                _worldItem.Collider.bounds.extents,
                _colliders,
                Quaternion.identity,
                ~0,
                QueryTriggerInteraction.Collide
            );
            
            for (var i = 0; i < hitCount; i++)
            {
                // Any single enabled zone is enough to turn gravity on; otherwise gravity is
                // switched off after the loop.
                if (_colliders[i].TryGetComponent<GravityZone>(out var gravityZone) &&
                    gravityZone.Enabled)
                {
                    UpdateGravityState(true);
                    
                    return;
                }
            }
            UpdateGravityState(false);
        }
        
        [Server]
        private void UpdateGravityState(bool hasGravity)
        {
            // The early return keeps the damping swap and the push to one application per actual
            // transition.
            if (hasGravity == _hasGravity) return;
            _hasGravity = hasGravity;
            
            _rigidbody.useGravity = hasGravity;

            if (hasGravity)
            {
                _rigidbody.linearDamping = _defaultDrag;
                _rigidbody.angularDamping = _defaultAngularDrag;
            }
            else
            {
                _rigidbody.linearDamping = _zeroGravityDrag;
                _rigidbody.angularDamping = _zeroGravityAngularDrag;
                
                // An impulse of about 1 upward plus up to 0.1 random, so the velocity change
                // depends on mass; for example, mass 2 gives roughly 0.5 upward.
                Vector3 startPush = (Vector3.up * 1f) + (UnityEngine.Random.insideUnitSphere * 0.1f);
                _rigidbody.AddForce(startPush, ForceMode.Impulse);
                _rigidbody.AddTorque(UnityEngine.Random.insideUnitSphere * 0.08f, ForceMode.Impulse);
            }
        }
        
        [Server]
        public void SetGrabbedVFX(bool enable)
        {
            // Setting the SyncVar on the server triggers OnGrabbedStateChanged where the value is
            // synced.
            _isGrabbedByGun = enable;
        }

        /// <summary>
        /// Does nothing when no VFX object is assigned.
        /// </summary>
        private void OnGrabbedStateChanged(bool oldVal, bool newVal)
        {
            if (_grabbedVfx != null)
            {
                _grabbedVfx.SetActive(newVal);
            }
        }
    }
}
