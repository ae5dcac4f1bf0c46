// Stand-in for UnityEngine.Collider and its box, sphere and mesh kinds (Unity engine):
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

        public Bounds bounds => PhysicsSimulation.BoxAround(LocalCenter, LocalSize * 0.5f, ToWorld);

        internal virtual Vector3 ToWorld(Vector3 local) => transform.TransformPoint(local);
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
        /// <summary>
        /// This box turns with the transform, so a rotated sphere gets a box up to √3 times as
        /// wide; Unity's sphere bounds do not change with rotation.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }
    }

    // No mesh geometry: the box is a unit cube.
    public class MeshCollider : Collider
    {
        [field: SerializeField] public bool convex { get; set; }
        internal override Vector3 LocalCenter => Vector3.zero;
        internal override Vector3 LocalSize => Vector3.one;
    }
}
