// Stands in for Unity's UnityEngine.AI.NavMeshAgent: holds what is set; no navigation mesh, no movement.
// Warp and Move place the transform directly; with no baked navigation mesh the agent is never on one.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public Vector3 velocity { get; set; }

        public float angularSpeed { get; set; } = 120f;

        public bool isStopped { get; set; }

        public bool isOnNavMesh => false;

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }

        public void Move(Vector3 offset)
        {
            transform.position += offset;
        }

        public void ResetPath()
        {
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path);
    }
}
