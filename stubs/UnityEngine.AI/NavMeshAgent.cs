// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): walks straight to its destination at its speed, after
// each frame's Update (StandIn.Engine.AfterUpdate), turning toward where it goes.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() => StandIn.Engine.AfterUpdate += MoveAll;

        [field: SerializeField] public float speed { get; set; } = 3.5f;
        [field: SerializeField] public float angularSpeed { get; set; } = 120f;
        [field: SerializeField] public float stoppingDistance { get; set; }

        public bool isStopped { get; set; }
        public bool hasPath { get; private set; }
        public bool pathPending => false;
        public Vector3 destination { get; private set; }
        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.HasData;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            destination = target;
            hasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.status = isOnNavMesh ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
            return isOnNavMesh;
        }

        public void ResetPath() => hasPath = false;

        static void MoveAll()
        {
            float dt = Time.deltaTime;
            foreach (var agent in FindObjectsOfType<NavMeshAgent>())
                if (agent != null && agent.isActiveAndEnabled) agent.Move(dt);
        }

        void Move(float dt)
        {
            if (!hasPath || isStopped || dt <= 0f || !NavMesh.HasData) return;
            Vector3 from = transform.position, to = destination - from;
            float left = to.magnitude - stoppingDistance;
            if (left <= 0f) return;
            Vector3 step = to / to.magnitude * Mathf.Min(speed * dt, left);
            transform.position = from + step;
            var flat = new Vector3(step.x, 0f, step.z);
            if (flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
