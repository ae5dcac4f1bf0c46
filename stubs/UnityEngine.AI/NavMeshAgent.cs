// Stand-in for UnityEngine.AI.NavMeshAgent (Unity engine): on the navmesh while it stands on a top (within Reach);
// its destination is the nearest point to the target on its own island (a partial path ends there); walks straight
// to it at its speed, after each frame's Update (StandIn.Engine.AfterUpdate), turning toward where it goes; within
// rounding of the stopping distance counts as arrived.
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
        public bool isOnNavMesh => Island >= 0;

        public float remainingDistance
        {
            get
            {
                float d = hasPath ? Vector3.Distance(transform.position, destination) : 0f;
                return d - stoppingDistance <= Rounding ? Mathf.Min(d, stoppingDistance) : d;
            }
        }

        const float Reach = 1f, Rounding = 1e-4f;

        // The island of the top the agent stands on, -1 when off the navmesh or disabled.
        int Island => isActiveAndEnabled && NavMesh.Nearest(transform.position, Reach, -1, out _, out int island) ? island : -1;

        public bool SetDestination(Vector3 target)
        {
            int island = Island;
            if (island < 0) return false;
            NavMesh.Nearest(target, float.PositiveInfinity, island, out var end, out _);
            destination = end;
            hasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            int island = Island;
            bool joined = island >= 0 && NavMesh.Nearest(targetPosition, Reach, -1, out _, out int at) && at == island;
            path.status = island < 0 ? NavMeshPathStatus.PathInvalid : joined ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return island >= 0;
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
            if (left <= Rounding) return;
            Vector3 step = to / to.magnitude * Mathf.Min(speed * dt, left);
            transform.position = from + step;
            var flat = new Vector3(step.x, 0f, step.z);
            if (flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
