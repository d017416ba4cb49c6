using UnityEngine;
using System;

namespace ZALVETIA.Essentials
{
    public static class ColliderExtensions
    {
        /// <summary>
        /// Find the nearest point on a surface of a collider to the world point.
        /// Can be used instead of Unity's built-in Collider.ClosestPoint(), which uses Vector3.positiveInfinity
        /// to determine if a point is inside a collider. 
        /// </summary>
        /// <param name="collider">The collider whose surface you'd like to inspect</param>
        /// <param name="samplePt_WS">The point to test</param>
        /// <param name="nearestPt_WS">The nearest point on the surface of the collider</param>
        /// <param name="isOnOrInside">Is this point on or inside the collider</param>
        public static void GetNearestPointOnCollider(
            this Collider collider,
            Vector3 samplePt_WS,
            out Vector3 nearestPt_WS,
            out bool isOnOrInside)
        {
            // ClosestPoint returns the sample itself when inside, so nearestPt_WS holds the
            // outside surface point when this returns false.
            isOnOrInside = IsPointOnOrInsideCollider(collider, samplePt_WS, out nearestPt_WS);

            if(!isOnOrInside)
            {
                return;
            }

            // Type is read before the checks only to name it in the exception.
            var colliderType = collider.GetType();

            if(collider is BoxCollider boxCollider)
            {
                _GetNearestPointOnCollider(samplePt_WS, boxCollider, out nearestPt_WS);
                return;
            }

            if(collider is SphereCollider sphereCollider)
            {
                _GetNearestPointOnCollider(samplePt_WS, sphereCollider, out nearestPt_WS);
                return;
            }

            // Only box and sphere colliders are handled for points on or inside.
            throw new NotSupportedException($"Collider of type {colliderType.Quoted()} not supported yet. Feel free to add implementation :)");
        }

        public static void GetNearestPointOnCollider(
            Vector3 samplePt_WS,
            SphereCollider sphereCollider,
            out Vector3 nearestPt_WS,
            out bool isOnOrInside)
        {
            isOnOrInside = IsPointOnOrInsideCollider(sphereCollider, samplePt_WS, out nearestPt_WS);

            if (!isOnOrInside)
            {
                return;
            }

            _GetNearestPointOnCollider(samplePt_WS, sphereCollider, out nearestPt_WS);
        }

        private static void _GetNearestPointOnCollider(
            Vector3 samplePt_WS,
            SphereCollider sphereCollider,
            out Vector3 nearestPt_WS)
        {
            var t = sphereCollider.transform;
            var centerPt_WS = t.TransformPoint(sphereCollider.center);
            // Uses the largest scale axis, so a non-uniformly scaled sphere is treated as the
            // sphere of that radius. Example: scale (1,2,3), radius 0.5 gives 1.5.
            var radiusWs = Mathf.Max(t.lossyScale.x, t.lossyScale.y, t.lossyScale.z) * sphereCollider.radius;
            var dir = Vector3.up;

            // At the exact center every direction is equally near, so Vector3.up is used to avoid
            // normalizing a zero vector.
            if (samplePt_WS != centerPt_WS)
            {
                dir = (samplePt_WS - centerPt_WS).normalized;
            }

            nearestPt_WS = centerPt_WS + dir * radiusWs;
        }

        public static void GetNearestPointOnCollider(
            Vector3 samplePt_WS,
            BoxCollider boxCollider,
            out Vector3 nearestPt_WS,
            out bool isOnOrInside)
        {
            isOnOrInside = IsPointOnOrInsideCollider(boxCollider, samplePt_WS, out nearestPt_WS);

            if (!isOnOrInside)
            {
                return;
            }

            _GetNearestPointOnCollider(samplePt_WS, boxCollider, out nearestPt_WS);
        }

        private static void _GetNearestPointOnCollider(
            Vector3 samplePt_WS,
            BoxCollider boxCollider,
            out Vector3 nearestPt_WS)
        {
            var t = boxCollider.transform;
            // Work in the box's local space, relative to its center, so the box is axis-aligned
            // with half-extents size/2.
            var testPt_LS = t.InverseTransformPoint(samplePt_WS) - boxCollider.center;
            var offset = boxCollider.size / 2f;

            // Each component is now the distance to the nearest face on that axis. Example: size
            // (2,2,2), point (0.8,0,0) gives offset (0.2,1,1).
            offset -= testPt_LS.Abs();

            var minComponent = Mathf.Min(offset.x, offset.y, offset.z);
            var minSigned = Vector3.zero;

            // Push along the axis with the smallest distance, toward the side the point lies on;
            // ties favor x, then y, then z.
            if (minComponent == offset.x)
            {
                // Sign is +1 at zero, so a point on the center plane moves toward the positive
                // face.
                minSigned = Mathf.Sign(testPt_LS.x) * Vector3.right * offset.x;
            }
            else if (minComponent == offset.y)
            {
                minSigned = Mathf.Sign(testPt_LS.y) * Vector3.up * offset.y;
            }
            else if (minComponent == offset.z)
            {
                minSigned = Mathf.Sign(testPt_LS.z) * Vector3.forward * offset.z;
            }

            // Add the center back before transforming to world space; example above yields local
            // (1,0,0).
            nearestPt_WS = t.TransformPoint(boxCollider.center + testPt_LS + minSigned);
        }

        /// <summary>
        /// Determine if a world space position is on or inside any Collider type
        /// </summary>
        /// <param name="collider">The Collider to test against</param>
        /// <param name="pt">Point to test</param>
        /// <param name="closestPointIfOutside">The closest point on the surface of the collider</param>
        /// <returns>True if input point is on or inside the Collider, otherwise false</returns>
        public static bool IsPointOnOrInsideCollider(
            Collider collider,
            Vector3 pt,
            out Vector3 closestPointIfOutside)
        {
            // Exact Vector3 equality (approximate in Unity) decides inside or outside; the out
            // value is assigned either way.
            return (closestPointIfOutside = collider.ClosestPoint(pt)) == pt;
        }
    }
}
