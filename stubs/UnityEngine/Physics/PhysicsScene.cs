// Stand-in for UnityEngine.PhysicsScene (Unity engine): a handle on the one physics world; same queries as Physics.
namespace UnityEngine
{
    public struct PhysicsScene
    {
        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public int OverlapBox(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default,
            int layerMask = Physics.AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Physics.Fill(Physics.OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);

        public int OverlapSphere(Vector3 position, float radius, Collider[] results, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction) =>
            Physics.Fill(Physics.OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
    }
}
