// Stand-in for UnityEngine.AI.NavMesh, NavMeshData, NavMeshHit, NavMeshPath (Unity engine): no geometry; any
// point is on the navmesh once some added data has been built.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }

    public class NavMeshData : Object
    {
        internal bool m_Built;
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

        static readonly List<NavMeshData> Added = new List<NavMeshData>();

        static NavMesh() => StandIn.Engine.Resetting += Added.Clear;

        internal static void Add(NavMeshData data) { if (data != null && !Added.Contains(data)) Added.Add(data); }
        internal static void Remove(NavMeshData data) => Added.Remove(data);
        internal static bool HasData => Added.Exists(d => d != null && d.m_Built);

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = HasData ? new NavMeshHit { position = sourcePosition, hit = true } : default;
            return hit.hit;
        }
    }
}
