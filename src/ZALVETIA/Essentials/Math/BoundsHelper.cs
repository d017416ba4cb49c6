/*
 * GetCorners lists the eight corners of a box. TransformBounds maps those corners through a matrix
 * and grows a box around them, so a rotated box yields the axis-aligned box that encloses it.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class BoundsHelper
    {
        /// <summary>
        /// Writes the eight corners of the bounds into corners, allocating it when too small.
        /// </summary>
        public static void GetCorners(Bounds bounds, ref Vector3[] corners)
        {
            // A caller can keep one array and pass it every time to avoid allocating. Entries past
            // index 7 in a longer array are left untouched.
            if (corners == null || corners.Length < 8)
                corners = new Vector3[8];

            var min = bounds.min;
            var max = bounds.max;
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 chooses x, bit 1 chooses y and bit 2 chooses z. For example, i = 5 (binary
                // 101) gives (max.x, min.y, max.z).
                corners[i] = new Vector3(
                    (i & 1) == 0 ? min.x : max.x,
                    (i & 2) == 0 ? min.y : max.y,
                    (i & 4) == 0 ? min.z : max.z);
            }
        }

        public static void GetCorners(BoundsInt bounds, ref Vector3[] corners)
        {
            // The integer box is rebuilt as a float Bounds from its center and size.
            GetCorners(new Bounds(bounds.center, bounds.size), ref corners);
        }

        /// <summary>
        /// The axis-aligned bounds, in world space, of local bounds under the transform.
        /// </summary>
        public static Bounds TransformBounds(this Transform transform, Bounds localBounds)
        {
            return TransformBounds(transform.localToWorldMatrix, localBounds);
        }

        public static Bounds TransformBounds(Matrix4x4 matrix, Bounds localBounds)
        {
            Vector3[] corners = null;
            GetCorners(localBounds, ref corners);
            // The box starts with zero size at the first transformed corner instead of the
            // untransformed center, so it holds only transformed points.
            var result = new Bounds(matrix.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                result.Encapsulate(matrix.MultiplyPoint3x4(corners[i]));
            }
            return result;
        }
    }
}
