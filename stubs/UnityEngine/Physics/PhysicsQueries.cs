// Part of the Unity stand-in (internal, not a Unity type): the physics queries behind Physics, PhysicsScene and
// Collider.Raycast. They test the enabled colliders on active objects of the loaded scenes that share the physics
// scene (scenes made with LocalPhysicsMode.Physics3D have their own), each by its world bounds (an axis-aligned
// box), with the layer mask, the maximum distance and triggers as asked. A query box is taken by the world box
// around it. Hits are as Unity documents them: a ray starting inside a collider does not hit it; a box cast that
// overlaps a collider at its start reports distance 0, point zero and the normal against the direction. No solver.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class PhysicsQueries
    {
        /// <summary>The colliders of the physics scene (0: the default one) that the query may see.</summary>
        internal static IEnumerable<Collider> Colliders(int physicsScene, int layerMask, QueryTriggerInteraction triggers)
        {
            bool hitTriggers = triggers == QueryTriggerInteraction.Collide || (triggers == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
            foreach (SceneData scene in SceneManager.LoadedWithDontDestroyOnLoad().Where(s => (s.localPhysics ? s.handle : 0) == physicsScene).ToList())
            {
                foreach (GameObject go in scene.roots.ToList().SelectMany(Engine.Subtree))
                {
                    if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                        continue;
                    foreach (Collider collider in go._components.OfType<Collider>())
                    {
                        if (!collider._destroyed && collider.enabled && (hitTriggers || !collider.isTrigger))
                            yield return collider;
                    }
                }
            }
        }

        /// <summary>Every hit of the ray on the colliders' bounds within maxDistance, in no set order.</summary>
        internal static List<RaycastHit> Raycast(int physicsScene, Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            if (direction == Vector3.zero)
                return hits;
            foreach (Collider collider in Colliders(physicsScene, layerMask, triggers))
            {
                if (RaycastBox(collider.bounds, origin, direction, maxDistance, out float distance, out Vector3 normal))
                    hits.Add(new RaycastHit { collider = collider, distance = distance, normal = normal, point = origin + direction * distance });
            }
            return hits;
        }

        /// <summary>The box swept along the direction: every collider that it overlaps at its start or meets within maxDistance.</summary>
        internal static List<RaycastHit> BoxCast(int physicsScene, Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            Vector3 extents = WorldExtents(halfExtents, orientation);
            direction = direction.normalized;
            foreach (Collider collider in Colliders(physicsScene, layerMask, triggers))
            {
                Bounds bounds = collider.bounds;
                if (Overlaps(bounds, center, extents))
                {
                    hits.Add(new RaycastHit { collider = collider, distance = 0f, normal = -direction, point = Vector3.zero });
                    continue;
                }
                var grown = new Bounds(bounds.center, bounds.size + 2f * extents);
                if (direction != Vector3.zero && RaycastBox(grown, center, direction, maxDistance, out float distance, out Vector3 normal))
                    hits.Add(new RaycastHit { collider = collider, distance = distance, normal = normal, point = bounds.ClosestPoint(center + direction * distance) });
            }
            return hits;
        }

        internal static List<Collider> OverlapBox(int physicsScene, Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction triggers)
        {
            Vector3 extents = WorldExtents(halfExtents, orientation);
            return Colliders(physicsScene, layerMask, triggers).Where(c => Overlaps(c.bounds, center, extents)).ToList();
        }

        /// <summary>The nearest hit, if any.</summary>
        internal static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        /// <summary>Copies at most results.Length hits; returns how many.</summary>
        internal static int Fill<T>(List<T> found, T[] results)
        {
            int count = Mathf.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, count);
            return count;
        }

        /// <summary>Where the ray enters the box (slab test); false when it starts inside, misses, or enters beyond maxDistance.</summary>
        internal static bool RaycastBox(Bounds box, Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            Vector3 min = box.min, max = box.max;
            for (int i = 0; i < 3; i++)
            {
                if (direction[i] == 0f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                        return false;
                    continue;
                }
                float near = (min[i] - origin[i]) / direction[i], far = (max[i] - origin[i]) / direction[i];
                if (near > far)
                    (near, far) = (far, near);
                if (near > enter)
                {
                    enter = near;
                    axis = i;
                }
                exit = Mathf.Min(exit, far);
            }
            if (axis < 0 || enter > exit || enter < 0f || enter > maxDistance)
                return false;
            distance = enter;
            normal[axis] = -Mathf.Sign(direction[axis]);
            return true;
        }

        /// <summary>True when the box around center with the extents overlaps the bounds by more than a touch.</summary>
        private static bool Overlaps(Bounds bounds, Vector3 center, Vector3 extents)
        {
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(center[i] - bounds.center[i]) >= extents[i] + bounds.extents[i])
                    return false;
            }
            return true;
        }

        /// <summary>Half extents of the world box around a box turned by the orientation (a zero quaternion counts as none).</summary>
        private static Vector3 WorldExtents(Vector3 halfExtents, Quaternion orientation)
        {
            if (orientation.x == 0f && orientation.y == 0f && orientation.z == 0f && orientation.w == 0f)
                return halfExtents;
            Vector3 x = orientation * new Vector3(halfExtents.x, 0f, 0f);
            Vector3 y = orientation * new Vector3(0f, halfExtents.y, 0f);
            Vector3 z = orientation * new Vector3(0f, 0f, halfExtents.z);
            return new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
        }
    }
}
