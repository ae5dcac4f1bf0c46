// Stand-in for UnityEngine.AI.NavMesh, NavMeshData, NavMeshHit, NavMeshPath (Unity engine): built data is the walkable
// tops (flat rectangles) its surface took from colliders; SamplePosition gives the nearest point on the added tops
// within the distance or fails. Tops join when they touch or overlap across and lie within a step of each other's
// height; the joined ones make one island, and a path is complete only within an island.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public class NavMeshData : Object
    {
        internal List<Bounds> m_Tops; // null until built
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        const float StepHeight = 0.75f, Touch = 0.01f;

        static readonly List<NavMeshData> Added = new List<NavMeshData>();

        static NavMesh() => StandIn.Engine.Resetting += Added.Clear;

        internal static void Add(NavMeshData data) { if (data != null && !Added.Contains(data)) Added.Add(data); }
        internal static void Remove(NavMeshData data) => Added.Remove(data);
        internal static bool HasData => Added.Exists(d => d != null && d.m_Tops != null);

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = Nearest(sourcePosition, maxDistance, -1, out var point, out _) ? new NavMeshHit { position = point, hit = true } : default;
            return hit.hit;
        }

        // The nearest point to p on the added tops within maxDistance (on the given island only, unless -1), and its island.
        internal static bool Nearest(Vector3 p, float maxDistance, int island, out Vector3 point, out int islandOf)
        {
            var (tops, islands) = Islands();
            point = default;
            islandOf = -1;
            float best = maxDistance;
            for (int i = 0; i < tops.Count; i++)
            {
                if (island >= 0 && islands[i] != island) continue;
                Vector3 q = tops[i].ClosestPoint(p);
                float d = Vector3.Distance(p, q);
                if (d > best) continue;
                (best, point, islandOf) = (d, q, islands[i]);
            }
            return islandOf >= 0;
        }

        // Every added top with its island: the lowest index among the tops joined to it.
        static (List<Bounds>, int[]) Islands()
        {
            var tops = new List<Bounds>();
            foreach (var d in Added)
                if (d != null && d.m_Tops != null) tops.AddRange(d.m_Tops);
            var island = new int[tops.Count];
            for (int i = 0; i < island.Length; i++) island[i] = i;
            for (bool changed = true; changed;)
            {
                changed = false;
                for (int i = 0; i < tops.Count; i++)
                    for (int j = i + 1; j < tops.Count; j++)
                        if (island[i] != island[j] && Joined(tops[i], tops[j]))
                        {
                            island[i] = island[j] = Mathf.Min(island[i], island[j]);
                            changed = true;
                        }
            }
            return (tops, island);
        }

        static bool Joined(Bounds a, Bounds b) =>
            Mathf.Abs(a.center.y - b.center.y) <= StepHeight
            && a.min.x <= b.max.x + Touch && b.min.x <= a.max.x + Touch
            && a.min.z <= b.max.z + Touch && b.min.z <= a.max.z + Touch;
    }
}
