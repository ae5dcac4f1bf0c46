// Host-side physics settings (no Unity counterpart): what a scene file would hold for a mesh collider.
using UnityEngine;

namespace StandIn
{
    public static class PhysicsWorld
    {
        // A mesh collider has no mesh here: its shape is this local box.
        public static void SetMeshBounds(MeshCollider collider, Vector3 center, Vector3 size)
        {
            collider.m_Center = center;
            collider.m_Size = size;
        }
    }
}
