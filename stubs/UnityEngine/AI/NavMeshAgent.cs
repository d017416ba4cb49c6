// Stands in for Unity's UnityEngine.AI.NavMeshAgent: holds what is set; no navigation mesh, no movement.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
    }
}
