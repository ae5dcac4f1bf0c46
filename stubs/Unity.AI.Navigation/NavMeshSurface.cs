// Stand-in for Unity.AI.Navigation.NavMeshSurface (Unity AI Navigation package): builds (marks) its data at once
// and adds it to the navmesh while enabled.
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshData navMeshData { get; set; }

        public void AddData() => NavMesh.Add(navMeshData);
        public void RemoveData() => NavMesh.Remove(navMeshData);

        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            data.m_Built = true;
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        void OnEnable() => AddData();
        void OnDisable() => RemoveData();
    }
}
