// Stand-in for UnityEngine.Collider and its box, sphere, capsule and mesh kinds (Unity engine):
// each is an axis-aligned box in world space (the local shape's box through the transform).
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        static Collider() => PhysicsSimulation.Init();

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal abstract Vector3 LocalCenter { get; }
        internal abstract Vector3 LocalSize { get; }

        internal bool Live => this != null && enabled && gameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                Vector3 c = LocalCenter, e = LocalSize * 0.5f;
                var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        // 0 = X, 1 = Y, 2 = Z
        [field: SerializeField] public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize
        {
            get { var s = Vector3.one * (radius * 2f); s[direction] = Mathf.Max(height, radius * 2f); return s; }
        }
    }

    // No mesh geometry: the box is the one the host gives with StandIn.PhysicsWorld.SetMeshBounds (a unit cube by default).
    public class MeshCollider : Collider
    {
        [field: SerializeField] public bool convex { get; set; }
        [SerializeField] internal Vector3 m_Center;
        [SerializeField] internal Vector3 m_Size = Vector3.one;
        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 LocalSize => m_Size;
    }
}
