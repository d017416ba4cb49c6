// Stands in for Unity's UnityEngine.StaticBatchingUtility: nothing is rendered, so combining meshes for
// static batching leaves the objects as they are.
namespace UnityEngine
{
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }

        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }
}
