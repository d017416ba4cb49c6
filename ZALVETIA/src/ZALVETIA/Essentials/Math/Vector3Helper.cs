namespace ZALVETIA.Essentials.Math
{
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    /// <summary>
    ///     <para>A static class providing helper functions for <see cref="Vector3" /> (<see cref="Vector3Int" />).</para>
    /// </summary>
    public static class Vector3Helper
    {
        //##################################################################################################################################################
        // METHODS

        /// <summary>
        ///     <para>Gets the maximum absolute component of the provided vector.</para>
        /// </summary>
        public static float GetMaximumAbsoluteComponent(Vector3 v)
        {
            // Takes absolute values first so a large negative component counts. Example: (-5, 2,
            // 3) gives 5.
            Vector3 absoluteV = new(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
            return Mathf.Max(absoluteV.x, Mathf.Max(absoluteV.y, absoluteV.z));
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the x and y components of the Vector3.</para>
        /// </summary>
        public static Vector2 XY(this Vector3 v)
        {
            // Drops z. RotateAroundPivot uses this to return to 2D after a Quaternion rotation.
            return new Vector2(v.x, v.y);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the x and z components of the Vector3.</para>
        /// </summary>
        public static Vector2 XZ(this Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the y and z components of the Vector3.</para>
        /// </summary>
        public static Vector2 YZ(this Vector3 v)
        {
            return new Vector2(v.y, v.z);
        }

        /// <summary>
        ///     <para>
        ///         Projects the vector v onto the normal by calculating the dot product between them and scaling the vector by
        ///         it.
        ///     </para>
        /// </summary>
        /// <param name="v">The vector to project.</param>
        /// <param name="onNormal">The normalized vector defining a direction in space onto which the vector is projected.</param>
        public static Vector3 Project(this Vector3 v, Vector3 onNormal)
        {
            // As with the Vector2 overload, onNormal need not be unit length. A zero onNormal
            // produces NaN components.
            return onNormal * (Vector3.Dot(v, onNormal) / onNormal.sqrMagnitude);
        }

        /// <summary>
        ///     <para>Shorthand for new Quaternion { eulerAngles = new Vector3(angleInDegrees, 0f, 0f) } * this.</para>
        /// </summary>
        /// <param name="angleInDegrees">The angle in degrees to rotate the vector around the x axis.</param>
        public static Vector3 RotateAroundX(this Vector3 v, float angleInDegrees)
        {
            // The eulerAngles setter overwrites the default quaternion, so the initializer yields
            // the same rotation as Quaternion.Euler(angle, 0, 0).
            return new Quaternion { eulerAngles = new Vector3(angleInDegrees, 0f, 0f) } * v;
        }

        /// <summary>
        ///     <para>Shorthand for new Quaternion { eulerAngles = new Vector3(0f, angleInDegrees, 0f) } * this.</para>
        /// </summary>
        /// <param name="angleInDegrees">The angle in degrees to rotate the vector around the y axis.</param>
        public static Vector3 RotateAroundY(this Vector3 v, float angleInDegrees)
        {
            return new Quaternion { eulerAngles = new Vector3(0f, angleInDegrees, 0f) } * v;
        }

        /// <summary>
        ///     <para>Shorthand for new Quaternion { eulerAngles = new Vector3(0f, 0f, angleInDegrees) } * this.</para>
        /// </summary>
        /// <param name="angleInDegrees">The angle in degrees to rotate the vector around the z axis.</param>
        public static Vector3 RotateAroundZ(this Vector3 v, float angleInDegrees)
        {
            return new Quaternion { eulerAngles = new Vector3(0f, 0f, angleInDegrees) } * v;
        }

        /// <summary>
        ///     <para>Applies the provided function to each component of the provided vector.</para>
        /// </summary>
        public static Vector3 Apply(this Vector3 v, Func<float, float> function)
        {
            // The function runs once per component, in x, y, z order.
            float x = function(v.x), y = function(v.y), z = function(v.z);
            return new Vector3(x, y, z);
        }

        public static Vector3 Clamp(this Vector3 v, Vector3 vMin, Vector3 vMax)
        {
            return new Vector3(
                Mathf.Clamp(v.x, vMin.x, vMax.x),
                Mathf.Clamp(v.y, vMin.y, vMax.y),
                Mathf.Clamp(v.z, vMin.z, vMax.z)
            );
        }

        public static Vector3 Round(this Vector3 v, float interval)
        {
            return new Vector3(v.x.Round(interval), v.y.Round(interval), v.z.Round(interval));
        }

        public static Vector3 Floor(this Vector3 v, float interval)
        {
            return new Vector3(v.x.Floor(interval), v.y.Floor(interval), v.z.Floor(interval));
        }

        public static Vector3 Ceil(this Vector3 v, float interval)
        {
            return new Vector3(v.x.Ceil(interval), v.y.Ceil(interval), v.z.Ceil(interval));
        }

        public static Vector3 ToVector3(this string s)
        {
            try
            {
                // Strips the first and last characters, which are the parentheses of
                // Vector3.ToString output. It then needs at least three comma-separated numbers;
                // any further values are ignored.
                string[] values = s.Substring(1, s.Length - 2).Split(',');
                return new Vector3(CultureNeutralParse.Float(values[0]), CultureNeutralParse.Float(values[1]),
                    CultureNeutralParse.Float(values[2]));
            }
            catch (Exception)
            {
                // Every failure is logged and yields Vector3.zero, including null, a string
                // shorter than two characters or an unparsable number. This result cannot be told
                // apart from a parsed "(0, 0, 0)".
                Debug.LogError("[Vector3Helper:ToVector3]: Input string was in the wrong format!");
                return Vector3.zero;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static Vector4 ToVector4(this Vector3 v, float w = 0f)
        {
            return new Vector4(v.x, v.y, v.z, w);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static string ToStringG17(this Vector3 v)
        {
            return v.ToString("G17");
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool Approximates(this Vector3 v, Vector3 other)
        {
            return Mathf.Approximately(v.x, other.x) && Mathf.Approximately(v.y, other.y) &&
                   Mathf.Approximately(v.z, other.z);
        }

        /// <summary>
        /// A zero component in w gives infinity, or NaN if the matching v component is also zero,
        /// following float division.
        /// </summary>
        public static Vector3 DivideComponentwise(this Vector3 v, Vector3 w)
        {
            return new Vector3(v.x / w.x, v.y / w.y, v.z / w.z);
        }

        public static Vector3 MultiplyComponentwise(Vector3 v, Vector3 w)
        {
            return new Vector3(v.x * w.x, v.y * w.y, v.z * w.z);
        }

        public static bool IsAnyNaN(this Vector3 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        }

        /// <summary>
        ///     <para>Calculates the world y angle bound to [0, 360].</para>
        /// </summary>
        public static float GetConsistentWorldYAngle(this Vector3 worldDirection)
        {
            // +360f % 360f bounds it to [0, 360] instead of [-180, 180]
            return (Vector3.SignedAngle(Vector3.forward, new Vector3(worldDirection.x, 0f, worldDirection.z),
                        Vector3.up) + 360f) %
                   360f;
        }

        /// <summary>
        /// Returns a copy; v itself is unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithX(this Vector3 v, float value)
        {
            return new(value, v.y, v.z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithY(this Vector3 v, float value)
        {
            return new(v.x, value, v.z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector3 WithZ(this Vector3 v, float value)
        {
            return new(v.x, v.y, value);
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow (https://stackoverflow.com/questions/62469392/c-sharp-how-can-i-find-the-shortest-distance-between-3d-point-and-line)
        ///         (slightly edited to not return NaN if the vector to be projected onto is 0; if d would then be 0, return the
        ///         start point), gives the distance between a line segment and a position.
        ///     </para>
        /// </summary>
        public static float DistanceFromLineSegment(Vector3 segmentStart, Vector3 segmentEnd, Vector3 position)
        {
            Vector3 segmentDir = segmentEnd - segmentStart;
            Vector3 v = position - segmentStart;

            // d is the projection of v onto the segment times the squared length. d <= 0 also
            // catches a zero-length segment, where d is 0, so the division below never sees lsq =
            // 0.
            float d = Vector3.Dot(v, segmentDir);
            if (d <= 0f)
            {
                return Vector3.Distance(position, segmentStart);
            }

            float lsq = Vector3.Dot(segmentDir, segmentDir);
            // d >= lsq means the projection reaches or passes the end point.
            if (lsq <= d)
            {
                return Vector3.Distance(position, segmentEnd);
            }

            // proj is measured from segmentStart, so it is compared with v, not position. Example:
            // segment (0,0,0)->(4,0,0) with position (1,3,0) gives d = 4, lsq = 16, proj (1,0,0),
            // distance 3.
            Vector3 proj = d / lsq * segmentDir;
            return Vector3.Distance(v, proj);
        }

        /// <summary>
        ///     <para>
        ///         From StackOverflow (https://stackoverflow.com/questions/62469392/c-sharp-how-can-i-find-the-shortest-distance-between-3d-point-and-line),
        ///         gives the distance between a line and a position.
        ///     </para>
        /// </summary>
        public static float DistanceFromLine(Vector3 posOnLine, Vector3 lineDir, Vector3 position)
        {
            Vector3 v = position - posOnLine;
            // The division lets lineDir have any length; the result is the length of v's part
            // perpendicular to the line. A zero lineDir divides by zero and gives NaN.
            return (v - Vector3.Dot(lineDir, v) * lineDir / lineDir.sqrMagnitude).magnitude;
        }
    }
}
