// Stand-in for Unity.AI.Navigation.NavMeshSurface (Unity AI Navigation package): collects from every loaded scene
// (CollectObjects.All) the live non-trigger colliders on its layers, as their boxes' flat tops, into its data at once;
// adds that data to the navmesh while enabled.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        public NavMeshData navMeshData { get; set; }
        [field: SerializeField] public LayerMask layerMask { get; set; } = ~0;

        public void AddData() => NavMesh.Add(navMeshData);
        public void RemoveData() => NavMesh.Remove(navMeshData);

        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            var colliders = Array.FindAll(PhysicsSimulation.Colliders(), c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0);
            data.m_Tops = new List<Bounds>(Array.ConvertAll(colliders, c =>
            {
                Bounds b = c.bounds;
                return new Bounds(new Vector3(b.center.x, b.max.y, b.center.z), new Vector3(b.extents.x * 2f, 0f, b.extents.z * 2f));
            }));
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        void OnEnable() => AddData();
        void OnDisable() => RemoveData();
    }
}
