// Stand-in for UnityEngine.Rigidbody (Unity engine): velocity, gravity, damping, forces; moved by the physics step.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        static Rigidbody() => PhysicsSimulation.Init();

        Vector3 _velocity, _angularVelocity;
        [SerializeField] bool _useGravity = true;
        [SerializeField] bool _isKinematic;
        internal Vector3 m_Force, m_Torque;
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
        public void Sleep() { m_Sleeping = true; _velocity = _angularVelocity = Vector3.zero; }

        // Force and Acceleration act over the next step; Impulse and VelocityChange at once.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (_isKinematic) return;
            if (mode == ForceMode.Force) m_Force += force / mass;
            else if (mode == ForceMode.Acceleration) m_Force += force;
            else _velocity += mode == ForceMode.Impulse ? force / mass : force;
            WakeUp();
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (_isKinematic) return;
            if (mode == ForceMode.Force) m_Torque += torque / mass;
            else if (mode == ForceMode.Acceleration) m_Torque += torque;
            else _angularVelocity += mode == ForceMode.Impulse ? torque / mass : torque;
            WakeUp();
        }

        internal void SetVelocityQuiet(Vector3 v) => _velocity = v;
        internal void SetAngularVelocityQuiet(Vector3 v) => _angularVelocity = v;
    }
}
