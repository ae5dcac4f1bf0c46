// Stand-in for UnityEngine.Rigidbody (Unity engine): velocity, gravity, damping, impulses; moved by the physics step.
namespace UnityEngine
{
    /// <summary>
    /// Holds a body's velocities and flags for the physics step. Here the ForceMode argument is
    /// ignored, and AddTorque divides by mass, where Unity divides by the inertia tensor.
    /// </summary>
    public class Rigidbody : Component
    {
        static Rigidbody() => PhysicsSimulation.Init();

        Vector3 _velocity, _angularVelocity;
        [SerializeField] bool _useGravity = true;
        [SerializeField] bool _isKinematic;
        internal bool m_Sleeping;

        [field: SerializeField] public float mass { get; set; } = 1f;
        [field: SerializeField] public float linearDamping { get; set; }
        [field: SerializeField] public float angularDamping { get; set; } = 0.05f;
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }

        public bool useGravity { get => _useGravity; set { _useGravity = value; WakeUp(); } }
        public bool isKinematic { get => _isKinematic; set { _isKinematic = value; WakeUp(); } }

        public Vector3 linearVelocity { get => _velocity; set { _velocity = value; WakeUp(); } }
        public Vector3 angularVelocity { get => _angularVelocity; set { _angularVelocity = value; WakeUp(); } }

        public bool IsSleeping() => m_Sleeping;
        public void WakeUp() => m_Sleeping = false;

        // Every caller gives an impulse: it changes the velocity at once.
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (_isKinematic) return;
            _velocity += force / mass;
            WakeUp();
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (_isKinematic) return;
            _angularVelocity += torque / mass;
            WakeUp();
        }

        internal void SetVelocityQuiet(Vector3 v) => _velocity = v;
        internal void SetAngularVelocityQuiet(Vector3 v) => _angularVelocity = v;
    }
}
