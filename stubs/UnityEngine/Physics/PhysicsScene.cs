// Stand-in for UnityEngine.PhysicsScene (a scene's own physics world) and PhysicsSceneExtensions.GetPhysicsScene:
// a scene made with LocalPhysicsMode.Physics3D has its own, the others share the default one. No solver, so
// Simulate moves nothing; the queries test the scene's colliders as the global Physics queries do (PhysicsQueries).
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public struct PhysicsScene
    {
        private readonly int m_Handle;

        internal PhysicsScene(int handle)
        {
            m_Handle = handle;
        }

        public bool IsValid() => true;

        public void Simulate(float step)
        {
        }

        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsQueries.Nearest(PhysicsQueries.Raycast(m_Handle, origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public int Raycast(Vector3 origin, Vector3 direction, RaycastHit[] raycastHits, float maxDistance = Mathf.Infinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsQueries.Fill(PhysicsQueries.Raycast(m_Handle, origin, direction, maxDistance, layerMask, queryTriggerInteraction), raycastHits);
        }
    }

    public static class PhysicsSceneExtensions
    {
        public static PhysicsScene GetPhysicsScene(this Scene scene) => new PhysicsScene(scene.Data != null && scene.Data.localPhysics ? scene.handle : 0);
    }
}
