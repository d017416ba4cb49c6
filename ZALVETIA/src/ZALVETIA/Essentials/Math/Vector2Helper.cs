namespace ZALVETIA.Essentials.Math
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    /// <summary>
    ///     <para>A static class providing helper functions for <see cref="Vector2" /> (<see cref="Vector2Int" />).</para>
    /// </summary>
    public static class Vector2Helper
    {
        /// <summary>
        /// Each axis is tested on its own and both tests must pass. Whether the edges count as
        /// inside follows IsInsideRange.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInsideAxisAlignedRectangle(this Vector2 v, Vector2 lowerLeft, Vector2 upperRight)
        {
            return v.x.IsInsideRange(lowerLeft.x, upperRight.x) && v.y.IsInsideRange(lowerLeft.y, upperRight.y);
        }

        /// <summary>
        ///     <para>
        ///         Rotate the vector v around the origin counter-clock-wise in degrees (i.e. shorthand for
        ///         Quaternion.Euler(0, 0, angle) * v).
        ///     </para>
        /// </summary>
        /// <param name="v">The vector to rotate.</param>
        /// <param name="angleInDegrees">The counter-clock-wise rotation angle in degrees.</param>
        public static Vector2 Rotate(this Vector2 v, float angleInDegrees)
        {
            // Converts degrees to radians and applies the standard 2D rotation matrix. Example: 90
            // degrees turns (1, 0) into roughly (0, 1), with a tiny float residue left in x.
            float ca = angleInDegrees * Mathf.Deg2Rad;
            float sa = Mathf.Sin(ca);
            float cosinus = Mathf.Cos(ca);

            return new Vector2(cosinus * v.x - sa * v.y, sa * v.x + cosinus * v.y);
        }

        /// <summary>
        ///     <para>Rotates the vector around pivot by angleInDegrees counter-clock-wise in degrees.</para>
        /// </summary>
        /// <param name="v">The vector to rotate.</param>
        /// <param name="pivot">The origin around which to rotate.</param>
        /// <param name="angleInDegrees">The counter-clock-wise rotation angle in degrees.</param>
        public static Vector2 RotateAroundPivot(this Vector2 v, Vector2 pivot, float angleInDegrees)
        {
            // Shifts v so the pivot sits at the origin, rotates about the z axis, then shifts
            // back. The z component of the cast is zero throughout and XY drops it.
            return (Quaternion.Euler(0f, 0f, angleInDegrees) * ((Vector3)v - (Vector3)pivot))
                .XY() + pivot;
        }

        /// <summary>
        ///     <para>
        ///         Calculates the degree angle between the provided vector direction and the (1,0)-Vector. (i.e. performs
        ///         Atan2(y, x) and multiplies with Mathf.Rad2Deg to find the angle)
        ///     </para>
        /// </summary>
        public static float Angle(this Vector2 v)
        {
            // The result lies in [-180, 180]. Example: (0, 1) gives 90 and (-1, 0) gives 180. A
            // zero vector yields 0 rather than NaN.
            return Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
        }

        /// <summary>
        ///     <para>Creates a normalized vector of length 1 rotated angleInDegrees in counter-clock-wise direction around the origin.</para>
        /// </summary>
        /// <param name="angleInDegrees">The counter-clock-wise rotation angle in degrees.</param>
        public static Vector2 FromAngle(float angleInDegrees)
        {
            // This is the inverse of Angle: for any non-zero v, FromAngle(v.Angle()) points the
            // same way as v. Example: 180 gives roughly (-1, 0).
            float angle = angleInDegrees * Mathf.Deg2Rad;
            return new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        }

        /// <summary>
        ///     <para>
        ///         Projects the vector v onto the normal by calculating the dot product between them and scaling the vector by
        ///         it.
        ///     </para>
        /// </summary>
        /// <param name="v">The vector to project.</param>
        /// <param name="onNormal">The normalized vector defining a direction in space onto which the vector is projected.</param>
        public static Vector2 Project(this Vector2 v, Vector2 onNormal)
        {
            // Dividing by sqrMagnitude makes the result independent of the normal's length, so
            // onNormal need not actually be unit length. A zero onNormal gives 0/0, so every
            // component becomes NaN.
            return onNormal * (Vector2.Dot(v, onNormal) / onNormal.sqrMagnitude);
        }

        /// <summary>
        /// Compares each component with Mathf.Approximately and requires both to match. It is not a
        /// distance threshold.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Approximates(this Vector2 v, Vector2 other)
        {
            return Mathf.Approximately(v.x, other.x) && Mathf.Approximately(v.y, other.y);
        }

        /// <summary>
        ///     <para>
        ///         Calculates the intersection between two lines. Lines can locally be seen as functions of type f(t) = origin
        ///         + t * direction. The intersection of the lines is the t where f1(t) = f2(t) for the two lines' functions.
        ///     </para>
        /// </summary>
        /// <param name="ray1">The first line (f1(t)) represented as a ray.</param>
        /// <param name="ray2">The second line (f2(t)) represented as a ray.</param>
        /// <param name="intersection">The point where the lines intersect.</param>
        /// <returns>True if the calculations were successful, false otherwise, e.g. if the lines are parallel.</returns>
        public static bool IntersectLines(Ray2D ray1, Ray2D ray2, out Vector2 intersection)
        {
            // This is the 2D cross product of the directions. Zero means they are parallel, which
            // also covers coincident lines and a zero-length direction.
            float denominator = ray1.direction.x * ray2.direction.y - ray2.direction.x * ray1.direction.y;

            if (denominator == 0f) // lines are parallel or overlapping
            {
                intersection = default;
                return false;
            }

            // Solves origin1 + t*dir1 = origin2 + u*dir2 for t by Cramer's rule; u is not needed.
            // Example: ray1 (0,0) dir (1,0) and ray2 (2,-1) dir (0,1) give denominator 1, s =
            // (2,-1), t = 2, so the intersection is (2, 0).
            Vector2 s = ray2.origin - ray1.origin;
            float t = (ray2.direction.y * s.x - ray2.direction.x * s.y) / denominator;

            // t may be negative, so both rays are treated as infinite lines in both directions.
            intersection = ray1.origin + t * ray1.direction;
            return true;
        }

        /// <summary>
        ///     <para>Returns whether the specified ray intersects the line segment from segStart to segEnd.</para>
        /// </summary>
        /// <param name="ray">The ray that might or might not intersect the line segment.</param>
        /// <param name="segStart">The start point of the line segment to check.</param>
        /// <param name="segEnd">The end point of the line segment to check.</param>
        /// <param name="intersection">The intersection point between ray and line segment if there is any.</param>
        /// <param name="epsilon">
        ///     Epsilon for widening the possible intersection area. Not 0 is useful e.g. for not checking pixel-perfect, which
        ///     is okay if checking for a left mouse click for example.
        /// </param>
        public static bool IntersectRayWithLineSegment(Ray2D ray, Vector2 segStart, Vector2 segEnd,
            out Vector2 intersection, float epsilon = 0f)
        {
            // Discards the relative positions but applies the same epsilon and rejection rules as
            // the full overload.
            return IntersectRayWithLineSegment(ray, segStart, segEnd, out intersection, out _, out _, epsilon);
        }

        /// <summary>
        ///     <para>Returns whether the specified ray intersects the line segment from segStart to segEnd.</para>
        /// </summary>
        /// <param name="ray">The ray that might or might not intersect the line segment.</param>
        /// <param name="segStart">The start point of the line segment to check.</param>
        /// <param name="segEnd">The end point of the line segment to check.</param>
        /// <param name="intersection">The intersection point between ray and line segment if there is any.</param>
        /// <param name="relativePosOnLineSegment">The relative position of intersection on the line segment from 0 to 1.</param>
        /// <param name="relativePosOnRay">The relative position of intersection on the ray's direction vector.</param>
        /// <param name="epsilon">
        ///     Epsilon for widening the possible intersection area. Not 0 is useful e.g. for not checking pixel-perfect, which
        ///     is okay if checking for a left mouse click for example.
        /// </param>
        public static bool IntersectRayWithLineSegment(Ray2D ray, Vector2 segStart, Vector2 segEnd,
            out Vector2 intersection, out float relativePosOnLineSegment, out float relativePosOnRay,
            float epsilon = 0f)
        {
            Vector2 e = segEnd - segStart;
            Vector2 d = ray.direction;

            // Zero when the segment is parallel to the ray or has zero length. The comparison is
            // exact, so nearly parallel input yields very large parameters rather than false.
            float denom = e.x * d.y - d.x * e.y;

            if (denom == 0f) // parallel
            {
                intersection = default;
                relativePosOnLineSegment = 0f;
                relativePosOnRay = 0f;
                return false;
            }

            Vector2 o = ray.origin - segStart;
            // Both values come from solving segStart + t*e = ray.origin + s*d. t runs 0..1 across
            // the segment, and s is measured in units of ray.direction. Example: ray (0,-1) dir
            // (0,1) against segment (-1,0)->(1,0) gives denom 2, t = 0.5, s = 1, intersection
            // (0,0).
            relativePosOnLineSegment = (d.y * o.x - d.x * o.y) / denom;
            relativePosOnRay = -(e.x * o.y - e.y * o.x) / denom;

            // The intersection is written even when the checks below return false, so callers must
            // check the return value before using it.
            intersection = segStart + relativePosOnLineSegment * e;

            // we check that the t for the line segment is between 0 and 1 because all larger t will be inside the segment and all t lower than 0 will be outside the segment
            // the intersection only happens on the ray, so the opposite direction is ignored and we also early-exit if there is no intersection
            if (relativePosOnLineSegment < -epsilon || relativePosOnLineSegment > 1f + epsilon ||
                relativePosOnRay < -epsilon)
            {
                // epsilon widens the accepted t range to [-epsilon, 1 + epsilon]. It also lets
                // hits up to epsilon behind the ray origin count.
                return false;
            }

            return true;
        }

        /// <summary>
        ///     <para>
        ///         Gives a boolean saying whether two line segments, defined by a1, a2 and b1, b2 respectively, intersect.
        ///     </para>
        /// </summary>
        /// <param name="a1">The first line segment's starting point.</param>
        /// <param name="a2">The first line segment's end point.</param>
        /// <param name="b1">The second line segment's starting point.</param>
        /// <param name="b2">The second line segment's end point.</param>
        public static bool FasterLineSegmentIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            // b is taken as b1 - b2 (reversed) so both parameters share the denominator a.y*b.x -
            // a.x*b.y. Alpha is the position along segment a, beta along segment b.
            Vector2 a = a2 - a1;
            Vector2 b = b1 - b2;
            Vector2 c = a1 - b1;

            float alphaNumerator = b.y * c.x - b.x * c.y;
            float alphaDenominator = a.y * b.x - a.x * b.y;
            float betaNumerator = a.x * c.y - a.y * c.x;
            float betaDenominator = a.y * b.x - a.x * b.y;

            bool doIntersect = true;

            // Parallel or collinear segments, including overlapping ones, always report no
            // intersection.
            if (alphaDenominator == 0f || betaDenominator == 0f)
            {
                doIntersect = false;
            }
            else
            {
                // Tests 0 <= numerator/denominator <= 1 without dividing. A negative denominator
                // flips the inequalities, hence the two branches. Endpoints count as intersecting.
                if (alphaDenominator > 0f)
                {
                    if (alphaNumerator < 0f || alphaNumerator > alphaDenominator)
                    {
                        doIntersect = false;
                    }
                }
                else if (alphaNumerator > 0f || alphaNumerator < alphaDenominator)
                {
                    doIntersect = false;
                }

                // Runs the same range check for the second segment. Once alpha has failed, the
                // result stays false whichever branch runs.
                if (doIntersect && betaDenominator > 0f)
                {
                    if (betaNumerator < 0f || betaNumerator > betaDenominator)
                    {
                        doIntersect = false;
                    }
                }
                else if (betaNumerator > 0f || betaNumerator < betaDenominator)
                {
                    doIntersect = false;
                }
            }

            return doIntersect;
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow: https://stackoverflow.com/questions/30418105/determine-where-two-line-segments-intersect
        ///     </para>
        ///     <para>
        ///         Gives the intersection points of two line segments, defined by their start and end points (p1, p2 and p3, p4
        ///         respectively).
        ///     </para>
        /// </summary>
        /// <param name="p1">The first line segment's starting point.</param>
        /// <param name="p2">The first line segment's end point.</param>
        /// <param name="p3">The second line segment's starting point.</param>
        /// <param name="p4">The second line segment's end point.</param>
        /// <param name="intersection">
        ///     The intersection point ("vector" from the origin to the intersection - no direction or length)
        ///     if there is one.
        /// </param>
        public static bool LineSegmentsIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4,
            out Vector2 intersection)
        {
            // Set up front so every false return leaves the out value at zero.
            intersection = Vector2.zero;

            float dx12 = p2.x - p1.x;
            float dy12 = p2.y - p1.y;
            float dx34 = p4.x - p3.x;
            float dy34 = p4.y - p3.y;

            // Zero for parallel or collinear segments and for a zero-length segment; all of these
            // return false.
            float denominator = dx12 * dy34 - dy12 * dx34;

            if (denominator == 0f) // parallel
            {
                return false;
            }

            // t1 is the position along p1->p2 and t2 along p3->p4, each 0..1 inside its segment.
            // Example: p1 (0,0), p2 (2,0), p3 (1,-1), p4 (1,1) give denominator 4 and t1 = t2 =
            // 0.5, so the intersection is (1,0).
            float t1 = ((p3.x - p1.x) * dy34 + (p1.y - p3.y) * dx34) / denominator;
            float t2 = ((p3.x - p1.x) * dy12 + (p1.y - p3.y) * dx12) / denominator;

            // The bounds are inclusive, so segments touching only at an endpoint count as
            // intersecting.
            if (t1 < 0f || t1 > 1f || t2 < 0f || t2 > 1f) // no intersection
            {
                return false;
            }

            intersection.x = p1.x + t1 * dx12;
            intersection.y = p1.y + t1 * dy12;
            return true;
        }

        /// <summary>
        ///     <para>
        ///         Gives a boolean saying whether the provided (2D) point is inside the polygon defined by the provided list
        ///         of points.
        ///     </para>
        /// </summary>
        /// <param name="polygon">The polygon defining a region in space.</param>
        /// <param name="point">The point to test for being inside the provided polygon.</param>
        public static bool IsPointInPolygon(this List<Vector2> polygon, Vector2 point)
        {
            // Sums the signed angle each edge subtends at the point. The total is about ±2π inside
            // and about 0 outside, so the 1 radian threshold separates them. Abs makes the winding
            // direction irrelevant.
            float angle = 0;
            int polygonPointCount = polygon.Count;

            // The modulo closes the polygon from the last point back to the first, so the first
            // point need not be repeated; a repeat adds only a zero angle. An empty list returns
            // false.
            for (int i = 0; i < polygonPointCount; i++)
            {
                Vector2 p1 = polygon[i];
                Vector2 p2 = polygon[(i + 1) % polygonPointCount];
                angle += GetAngle(p1.x, p1.y, point.x, point.y, p2.x, p2.y);
            }

            return Mathf.Abs(angle) > 1f;
        }

        // From: http://wiki.unity3d.com/index.php/PolyContainsPoint
        private static float GetAngle(float Ax, float Ay, float Bx, float By, float Cx, float Cy)
        {
            // Returns the angle at B (the tested point) from BA to BC, in [-π, π]. The summation
            // relies on Atan2 keeping the sign.
            GetDotProductAndCrossProductLength(Ax, Ay, Bx, By, Cx, Cy, out float cross, out float dot);
            return Mathf.Atan2(cross, dot);
        }

        public static void GetDotProductAndCrossProductLength(float Ax, float Ay, float Bx, float By, float Cx,
            float Cy, out float crossProductLength, out float dotProduct)
        {
            // Builds the vectors from B to A and from B to C. The cross value is the z component
            // of their 3D cross product and is positive when C lies counter-clockwise of A as seen
            // from B.
            float ABx = Ax - Bx;
            float ABy = Ay - By;
            float CBx = Cx - Bx;
            float CBy = Cy - By;

            crossProductLength = ABx * CBy - ABy * CBx;
            dotProduct = ABx * CBx + ABy * CBy;
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow (https://stackoverflow.com/questions/849211/shortest-distance-between-a-point-and-a-line-segment#answer-1501725),
        ///         gives the distance between a line segment and a position.
        ///     </para>
        /// </summary>
        /// <param name="startPoint">Start of the line segment (start vertex).</param>
        /// <param name="endPoint">End of the line segment (end vertex).</param>
        /// <param name="position">The point to test against.</param>
        /// <returns>The distance from position to the line segment defined by startPoint and endPoint.</returns>
        public static float DistanceFromLineSegment(Vector2 startPoint, Vector2 endPoint, Vector2 position)
        {
            Vector2 v = endPoint - startPoint;
            float magnitudeSqr = v.sqrMagnitude;

            Vector2 w = position - startPoint;

            // t is the projection of position onto the segment's line, as a fraction of the
            // segment. Values outside (0, 1) snap to the nearer endpoint. Example: segment
            // (0,0)->(4,0) with position (1,3) gives t = 0.25, foot (1,0), distance 3.
            float t = magnitudeSqr == 0f ? 0f : Vector2.Dot(w, v) / magnitudeSqr;

            if (t <= 0f)
            {
                // w already points from startPoint to position, so its length is the distance.
                return w.magnitude;
            }

            if (t >= 1f)
            {
                return Vector2.Distance(position, endPoint);
            }

            Vector2 intersection = startPoint + t * v;
            return Vector2.Distance(position, intersection);
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow (https://stackoverflow.com/questions/849211/shortest-distance-between-a-point-and-a-line-segment#answer-1501725),
        ///         gives the closest point on the line segment to a position.
        ///     </para>
        /// </summary>
        /// <param name="startPoint">Start of the line segment (start vertex).</param>
        /// <param name="endPoint">End of the line segment (end vertex).</param>
        /// <param name="position">The point to test against.</param>
        public static Vector2 ClosestPointOnLineSegment(Vector2 startPoint, Vector2 endPoint, Vector2 position)
        {
            Vector2 v = endPoint - startPoint;
            float magnitudeSqr = v.sqrMagnitude;

            Vector2 w = position - startPoint;

            // Uses the same clamped projection as DistanceFromLineSegment; keep the two in step.
            float t = magnitudeSqr == 0f ? 0f : Vector2.Dot(w, v) / magnitudeSqr;

            if (t <= 0f)
            {
                return startPoint;
            }

            if (t >= 1f)
            {
                return endPoint;
            }

            return startPoint + t * v;
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow (https://stackoverflow.com/questions/849211/shortest-distance-between-a-point-and-a-line-segment#answer-1501725),
        ///         gives the closest point on the line segment and the distance to a position.
        ///     </para>
        /// </summary>
        /// <param name="startPoint">Start of the line segment (start vertex).</param>
        /// <param name="endPoint">End of the line segment (end vertex).</param>
        /// <param name="position">The point to test against.</param>
        public static (Vector2 closestPoint, float distance) ClosestPointOnAndDistanceToLineSegment(Vector2 startPoint,
            Vector2 endPoint, Vector2 position)
        {
            Vector2 v = endPoint - startPoint;
            float magnitudeSqr = v.sqrMagnitude;

            Vector2 w = position - startPoint;

            // Computes the closest point once and reuses it for the distance.
            float t = magnitudeSqr == 0f ? 0f : Vector2.Dot(w, v) / magnitudeSqr;

            if (t <= 0f)
            {
                return (startPoint, w.magnitude);
            }

            if (t >= 1f)
            {
                return (endPoint, Vector2.Distance(position, endPoint));
            }

            Vector2 intersection = startPoint + t * v;
            return (intersection, Vector2.Distance(position, intersection));
        }

        /// <summary>
        ///     <para>Applies the provided function to each component of the provided vector.</para>
        /// </summary>
        public static Vector2 Apply(this Vector2 v, Func<float, float> function)
        {
            // The function runs once per component, x before y, which matters if it has side
            // effects.
            float x = function(v.x), y = function(v.y);
            return new Vector4(x, y);
        }

        /// <summary>
        /// Each axis is clamped independently, so the result lies in the box spanned by vMin and
        /// vMax.
        /// </summary>
        public static Vector2 Clamp(this Vector2 v, Vector2 vMin, Vector2 vMax)
        {
            return new(
                Mathf.Clamp(v.x, vMin.x, vMax.x),
                Mathf.Clamp(v.y, vMin.y, vMax.y)
            );
        }

        /// <summary>
        /// Both axes use the same interval; the rounding rule follows the float Round extension.
        /// </summary>
        public static Vector2 Round(this Vector2 v, float interval)
        {
            return new Vector2(v.x.Round(interval), v.y.Round(interval));
        }

        public static Vector2 Floor(this Vector2 v, float interval)
        {
            return new Vector2(v.x.Floor(interval), v.y.Floor(interval));
        }

        public static Vector2 Ceil(this Vector2 v, float interval)
        {
            return new Vector2(v.x.Ceil(interval), v.y.Ceil(interval));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 ToVector3(this Vector2 v, float z = 0f)
        {
            return new Vector3(v.x, v.y, z);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 ToVector3(this Vector2Int v, float z = 0f)
        {
            return new Vector3(v.x, v.y, z);
        }

        /// <summary>
        /// G17 prints enough digits that the text converts back to the same component values,
        /// unlike the default short format.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToStringG17(this Vector2 v)
        {
            return v.ToString("G17");
        }

        /// <summary>
        /// float.IsNaN is needed because NaN never equals itself. Infinity is not reported.
        /// </summary>
        public static bool IsAnyNaN(this Vector2 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y);
        }

        public static bool IntersectRayWithRect(Ray2D ray, Rect rect, out Vector2 intersection)
        {
            // The corners are pMin bottom-left, pMax bottom-right, pMin2 top-left and pMax2
            // top-right. The calls below pair them into the bottom, top, left and right edges.
            Vector2 pMin = new(rect.xMin, rect.yMin),
                pMax = new(rect.xMax, rect.yMin),
                pMin2 = new(rect.xMin, rect.yMax),
                pMax2 = new(rect.xMax, rect.yMax);

            bool wasIntersection = false;
            float closestIntersectionDistance = 0f;
            Vector2 closestIntersectionPoint = Vector2.zero, actualIntersection;

            // if the start of the ray is inside the rect already, the line segments are widened slightly beyond the border
            float epsilon = rect.Contains(ray.origin) ? 0.00001f : 0f;

            // With the origin inside, the nearest accepted hit is where the ray leaves the rect.
            // The epsilon also lets a ray passing exactly through a corner count.
            void CheckEdge(Vector2 v1, Vector2 v2)
            {
                // relativePosOnRay is distance the ray.origin is away from the intersection point along ray.direction times length of ray.direction (which is normalized...)
                // so relativePosOnRay is basically the distance to pos1 along the given ray
                if (IntersectRayWithLineSegment(ray, v1, v2, out actualIntersection, out _, out float relativePosOnRay,
                        epsilon))
                {
                    // The smallest relativePosOnRay wins. On an exact tie the first edge checked
                    // is kept, so the call order decides which edge is reported at a corner.
                    if (wasIntersection) // the closest of multiple intersections is chosen
                    {
                        if (relativePosOnRay < closestIntersectionDistance)
                        {
                            closestIntersectionPoint = actualIntersection;
                            closestIntersectionDistance = relativePosOnRay;
                        }
                    }
                    else
                    {
                        wasIntersection = true;

                        closestIntersectionPoint = actualIntersection;
                        closestIntersectionDistance = relativePosOnRay;
                    }
                }
            }

            CheckEdge(pMin, pMax);
            CheckEdge(pMin2, pMax2);
            CheckEdge(pMin, pMin2);
            CheckEdge(pMax, pMax2);

            // Stays Vector2.zero when no edge is hit.
            intersection = closestIntersectionPoint;
            return wasIntersection;
        }

        /// <summary>
        /// Vector2 is a struct, so this returns a changed copy and leaves v unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 WithX(this Vector2 v, float value)
        {
            return new(value, v.y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector2 WithY(this Vector2 v, float value)
        {
            return new(v.x, value);
        }
    }
}
