// Stand-in for UnityEngine.Physics (Unity engine): gravity and scene queries over the one world's colliders
// (boxes; a sphere collider is a real sphere for raycasts). Triggers are hit unless the query says Ignore.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        internal static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = DefaultGravity;

        /// <summary>
        /// Empty here because every query reads the colliders' transforms at call time; in Unity
        /// this call pushes pending Transform changes to the physics engine.
        /// </summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            float len = direction.magnitude;
            if (len < 1e-6f) return false;
            direction /= len;
            bool found = false;
            foreach (var c in Query(layerMask, queryTriggerInteraction))
                if (RayHit(c, origin, direction, out float t, out Vector3 n) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { collider = c, distance = t, point = origin + direction * t, normal = n };
                }
            return found;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // the rotated box is tested as the axis-aligned box around it
            if (orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f) orientation = Quaternion.identity;
            var box = PhysicsSimulation.BoxAround(Vector3.zero, halfExtents, v => center + orientation * v);
            var result = new List<Collider>();
            foreach (var c in Query(layerMask, queryTriggerInteraction))
                if (c.bounds.Intersects(box)) result.Add(c);
            return result.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (var c in Query(layerMask, queryTriggerInteraction))
            {
                bool hit = c is SphereCollider s
                    ? (s.WorldCenter - position).magnitude <= radius + s.WorldRadius
                    : (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius;
                if (hit) result.Add(c);
            }
            return result.ToArray();
        }

        internal static int Fill(Collider[] found, Collider[] results)
        {
            int n = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction q)
        {
            foreach (var c in PhysicsSimulation.Colliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore))
                    yield return c;
        }

        // Entry distance along a unit ray; a ray starting inside a collider does not hit it.
        static bool RayHit(Collider c, Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (c is SphereCollider s)
            {
                Vector3 oc = o - s.WorldCenter;
                float r = s.WorldRadius, b = Vector3.Dot(oc, d), cc = oc.sqrMagnitude - r * r;
                if (cc <= 0f) return false;
                float disc = b * b - cc;
                if (disc < 0f || b > 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                normal = (o + d * t - s.WorldCenter).normalized;
                return true;
            }
            Bounds box = c.bounds;
            Vector3 lo = box.min, hi = box.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            normal[axis] = d[axis] > 0f ? -1f : 1f;
            return true;
        }
    }
}
