/*
 * Holds shared static scratch buffers for non-allocating physics queries, plus a comparison that
 * orders hits nearest first with colliderless hits last.
 */
using UnityEngine;

namespace TelroDex
{
    public static class RaycastCache
    {
        public static int RaycastHitDistanceComparison(RaycastHit hit1, RaycastHit hit2)
        {
            if (hit1.collider == null && hit2.collider == null)
            {
                return 0;
            }
            if (hit1.collider == null)
            {
                return 1;
            }
            if (hit2.collider == null)
            {
                return -1;
            }
            return hit1.distance.CompareTo(hit2.distance);
        }

        public static RaycastHit[] raycastHits = new RaycastHit[100];

        /// <summary>
        /// Queries that find more than 1000 colliders lose the surplus results.
        /// </summary>
        public static Collider[] colliders = new Collider[1000];
    }
}
