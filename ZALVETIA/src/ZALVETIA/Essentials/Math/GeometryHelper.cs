using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class GeometryHelper
    {
        /// <summary>
        ///     Find the nearest point inside of (or on the shell of) a capsule to the given sample point.
        ///     Returns true if SamplePoint was inside (or on the shell of) the capsule, and pointOut contains SamplePoint.
        ///     Otherwise, returns false and sets pointOut to the point on the shell of the capsule that is closest to SamplePoint.
        /// </summary>
        /// <param name="samplePoint">desired point in world coordinates</param>
        /// <param name="axis">local axis of cylinder</param>
        /// <param name="center">center of capsule in world coordinates</param>
        /// <param name="radius">cap radius</param>
        /// <param name="height">cylinder height + total cap height</param>
        /// <param name="pointOut">sphere/capsule coordinates in world coordinates</param>
        public static bool GetNearestPointInCapsule(Vector3 samplePoint, Vector3 axis,
            Vector3 center, float radius, float height,
            out Vector3 pointOut)
        {
            // Clamping keeps halfHeight at or above zero.
            height = Mathf.Max(height, radius * 2); // if height is too small, capsule is a sphere
            Vector3 normalizedAxis = axis.normalized;
            Vector3 centerToPoint = samplePoint - center;
            // Distance from center to each cap sphere center. Example: height 4, radius 1 gives 1.
            float halfHeight = height * 0.5f - radius;

            // decompose vector into parallel and perpendicular components
            Vector3 planeProjection = Vector3.ProjectOnPlane(centerToPoint, normalizedAxis);
            Vector3 axisProjection = centerToPoint - planeProjection;

            // Scaled so that ±1 marks the cap sphere centers. When halfHeight is 0 this becomes
            // ±Infinity or NaN, which fails the test below, and the sphere branch then uses center
            // itself.
            float parallelDistance = Vector3.Dot(axisProjection, normalizedAxis) / halfHeight;
            float perpendicularDistance = planeProjection.magnitude;
            if (Mathf.Abs(parallelDistance) <= 1) // inside cylinder range
            {
                if (perpendicularDistance <= radius) // inside cylinder
                {
                    pointOut = samplePoint;
                    return true;
                }

                // project to edge of cylinder
                pointOut = planeProjection.normalized * radius + axisProjection + center;
                return false;
            }

            // determine which sphere we are closest to
            Vector3 sphereCenter = center + Mathf.Sign(parallelDistance) * normalizedAxis * halfHeight;
            Vector3 centerToSamplePoint = samplePoint - sphereCenter;
            float distanceToSphereCenter = centerToSamplePoint.magnitude;
            if (distanceToSphereCenter <= radius) // inside sphere
            {
                pointOut = samplePoint;
                return true;
            }

            // project to border of sphere
            pointOut = centerToSamplePoint / distanceToSphereCenter * radius + sphereCenter;
            return false;
        }

        public static bool RayIntersectsCapsule(Ray ray, Vector3 capsuleCenter, Vector3 capsuleAxis, float radius,
            float height, out bool originWithinCapsule, out float enter)
        {
            originWithinCapsule = false;
            // enter stays float.MaxValue on a miss.
            enter = float.MaxValue;

            // capsuleAxis is not normalized here, so these offsets and the Cross test below only
            // match the capsule for a unit-length axis.
            Vector3 pointA = capsuleCenter + capsuleAxis * (height / 2 - radius);
            Vector3 pointB = capsuleCenter - capsuleAxis * (height / 2 - radius);

            // Check if the ray origin is within the capsule
            if ((ray.origin - pointA).sqrMagnitude <= radius * radius || (ray.origin - pointB).sqrMagnitude <= radius * radius ||
                Vector3.Project(ray.origin - capsuleCenter, capsuleAxis).magnitude <= height / 2 - radius &&
                Vector3.Cross(ray.origin - capsuleCenter, capsuleAxis).magnitude <= radius)
            {
                originWithinCapsule = true;
                enter = 0f;
                return true;
            }

            bool hasHitA = RayIntersectsSphere(ray, pointA, radius, out float dstToPointA);
            bool hasHitB = RayIntersectsSphere(ray, pointB, radius, out float dstToPointB);
            // The cylinder starts at pointB and has length height - 2 * radius, so it ends at
            // pointA. Only its curved side is tested; the cap spheres cover the ends.
            bool hasHitC = RayIntersectsCylinder(ray, pointB, capsuleAxis, radius, height - radius * 2, out float dstToCylinder);

            if (!hasHitA && !hasHitB && !hasHitC)
            {
                return false;
            }

            // enter becomes the nearest hit among the three parts.
            if (hasHitA)
            {
                enter = Mathf.Min(enter, dstToPointA);
            }

            if (hasHitB)
            {
                enter = Mathf.Min(enter, dstToPointB);
            }

            if (hasHitC)
            {
                enter = Mathf.Min(enter, dstToCylinder);
            }

            return true;
        }

        public static bool RayIntersectsSphere(Ray ray, Vector3 sphereCenter, float radius, out float distance)
        {
            distance = float.PositiveInfinity;

            Vector3 oc = sphereCenter - ray.origin;

            // Unity's Ray keeps direction normalized, so this is the distance along the ray to the
            // point closest to the center.
            float projectedDistance = Vector3.Dot(oc, ray.direction);
            float ocSquaredMagnitude = oc.sqrMagnitude;

            float projectedDistanceSquared = projectedDistance * projectedDistance;
            float radiusSquared = radius * radius;

            // Pythagoras: the squared distance from the center to the ray's line.
            float triangleAdjacentSideSquared = ocSquaredMagnitude - projectedDistanceSquared;

            // outside of sphere
            if (triangleAdjacentSideSquared > radiusSquared)
            {
                return false;
            }

            float triangleOppositeSide = Mathf.Sqrt(radiusSquared - triangleAdjacentSideSquared);

            // Example: center (0,0,5), radius 1, ray from the origin along +z gives t0 = 4, t1 =
            // 6, and a distance of 4. With the origin inside, t0 is negative and t1 is used.
            float t0 = projectedDistance - triangleOppositeSide;
            float t1 = projectedDistance + triangleOppositeSide;

            if (t0 > 0 && t0 < distance)
            {
                distance = t0;
            }

            if (t1 > 0 && t1 < distance)
            {
                distance = t1;
            }

            // Hits only behind the origin return false.
            return distance != float.PositiveInfinity;
        }

        public static bool RayIntersectsCylinder(Ray ray, Vector3 cylinderBaseCenter, Vector3 cylinderAxis, float radius,
            float height, out float distance)
        {
            distance = float.PositiveInfinity;

            Vector3 normalizedCylinderAxis = cylinderAxis.normalized;
            Vector3 relativeRayOrigin = ray.origin - cylinderBaseCenter;

            float dirAxisDot = Vector3.Dot(ray.direction, normalizedCylinderAxis);
            float ocAxisDot = Vector3.Dot(relativeRayOrigin, normalizedCylinderAxis);

            // Quadratic in t for an infinite cylinder with the axial components removed. A ray
            // parallel to the axis gives a = 0 and non-finite roots, which fail the checks below.
            float a = Vector3.Dot(ray.direction, ray.direction) - dirAxisDot * dirAxisDot;
            float b = 2 * (Vector3.Dot(ray.direction, relativeRayOrigin) - dirAxisDot * ocAxisDot);
            float c = Vector3.Dot(relativeRayOrigin, relativeRayOrigin) - ocAxisDot * ocAxisDot - radius * radius;

            float discriminant = b * b - 4 * a * c;

            if (discriminant < 0)
            {
                return false;
            }

            float sqrtDiscriminant = Mathf.Sqrt(discriminant);
            float t0 = (-b - sqrtDiscriminant) / (2 * a);
            float t1 = (-b + sqrtDiscriminant) / (2 * a);

            Vector3 incidentA = ray.origin + t0 * ray.direction - cylinderBaseCenter;
            Vector3 incidentB = ray.origin + t1 * ray.direction - cylinderBaseCenter;

            // A root counts only if it lies ahead of the origin and its axial coordinate is within
            // [0, height] from the base center.
            if (t0 >= 0 && Vector3.Dot(incidentA, normalizedCylinderAxis) >= 0 &&
                Vector3.Dot(incidentA, normalizedCylinderAxis) <= height && t0 < distance)
            {
                distance = t0;
            }

            if (t1 >= 0 && Vector3.Dot(incidentB, normalizedCylinderAxis) >= 0 &&
                Vector3.Dot(incidentB, normalizedCylinderAxis) <= height && t1 < distance)
            {
                distance = t1;
            }

            return distance != float.PositiveInfinity;
        }
    }
}
