// Stand-in for UnityEngine.AI.NavMesh, NavMeshData, NavMeshHit, NavMeshPath (Unity engine): no geometry; any
// point is on the navmesh once some added data has been built, and paths are straight lines.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public class NavMeshData : Object
    {
        internal bool m_Built;
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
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
            hit = HasData ? new NavMeshHit { position = sourcePosition, normal = Vector3.up, hit = true } : default;
            return hit.hit;
        }

        internal static bool CalculatePath(Vector3 source, Vector3 target, NavMeshPath path)
        {
            if (!HasData) { path.ClearCorners(); return false; }
            path.m_Corners = new[] { source, target };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
