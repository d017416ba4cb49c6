namespace ZALVETIA.Essentials.Math
{
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;

    /// <summary>
    ///     <para>A static class providing helper functions for <see cref="Vector4" />.</para>
    /// </summary>
    public static class Vector4Helper
    {
        //##################################################################################################################################################
        // METHODS

        /// <summary>
        ///     <para>Returns a Vector2 filled with the x and y components of the Vector4.</para>
        /// </summary>
        public static Vector2 XY(this Vector4 v)
        {
            return new Vector2(v.x, v.y);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the x and z components of the Vector4.</para>
        /// </summary>
        public static Vector2 XZ(this Vector4 v)
        {
            return new Vector2(v.x, v.z);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the y and z components of the Vector4.</para>
        /// </summary>
        public static Vector2 YZ(this Vector4 v)
        {
            return new Vector2(v.y, v.z);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the x and w components of the Vector4.</para>
        /// </summary>
        public static Vector2 XW(this Vector4 v)
        {
            return new Vector2(v.x, v.w);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the y and w components of the Vector4.</para>
        /// </summary>
        public static Vector2 YW(this Vector4 v)
        {
            return new Vector2(v.y, v.w);
        }

        /// <summary>
        ///     <para>Returns a Vector2 filled with the z and w components of the Vector4.</para>
        /// </summary>
        public static Vector2 ZW(this Vector4 v)
        {
            return new Vector2(v.z, v.w);
        }

        /// <summary>
        ///     <para>Returns a Vector3 filled with the x, y and z components of the Vector4.</para>
        /// </summary>
        public static Vector3 XYZ(this Vector4 v)
        {
            // Drops w without dividing by it, so this is not a homogeneous-to-Cartesian
            // conversion.
            return new Vector3(v.x, v.y, v.z);
        }

        /// <summary>
        ///     <para>Applies the provided function to each component of the provided vector.</para>
        /// </summary>
        public static Vector4 Apply(this Vector4 v, Func<float, float> function)
        {
            // The function runs once per component, in x, y, z, w order, which matters for
            // functions with side effects.
            float x = function(v.x), y = function(v.y), z = function(v.z), w = function(v.w);
            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Every component, w included, uses the same interval.
        /// </summary>
        public static Vector4 Round(this Vector4 v, float interval)
        {
            return new Vector4(v.x.Round(interval), v.y.Round(interval), v.z.Round(interval), v.w.Round(interval));
        }

        public static Vector4 Floor(this Vector4 v, float interval)
        {
            return new Vector4(v.x.Floor(interval), v.y.Floor(interval), v.z.Floor(interval), v.w.Floor(interval));
        }

        public static Vector4 Ceil(this Vector4 v, float interval)
        {
            return new Vector4(v.x.Ceil(interval), v.y.Ceil(interval), v.z.Ceil(interval), v.w.Ceil(interval));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static string ToStringG17(this Vector4 v)
        {
            return v.ToString("G17");
        }

        /// <summary>
        /// Each of the four components must pass Mathf.Approximately on its own; w gets no special
        /// treatment.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public static bool Approximates(this Vector4 v, Vector4 other)
        {
            return Mathf.Approximately(v.x, other.x) && Mathf.Approximately(v.y, other.y) &&
                   Mathf.Approximately(v.z, other.z) && Mathf.Approximately(v.w, other.w);
        }

        /// <summary>
        /// IsNaN is required because NaN compares unequal to everything, itself included.
        /// Infinities are not reported.
        /// </summary>
        public static bool IsAnyNaN(this Vector4 v)
        {
            return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z) || float.IsNaN(v.w);
        }

        /// <summary>
        /// Vector4 is a struct, so the With* methods return a changed copy and leave v untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 WithX(this Vector4 v, float value)
        {
            return new(value, v.y, v.z, v.w);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 WithY(this Vector4 v, float value)
        {
            return new(v.x, value, v.z, v.w);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 WithZ(this Vector4 v, float value)
        {
            return new(v.x, v.y, value, v.w);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Vector4 WithW(this Vector4 v, float value)
        {
            return new(v.x, v.y, v.z, value);
        }
    }
}
