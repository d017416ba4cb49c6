/*
 * Element-wise Matrix4x4 helpers that sum two matrices, scale every entry by one scalar, and print
 * a matrix with G17 precision. Matrix4x4 is a struct passed by value, so each method builds a new
 * result and never alters its arguments.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.Math
{
    public static class MatrixHelper
    {
        /// <summary>
        ///     Returns the sum of two matrices
        /// </summary>
        public static Matrix4x4 AddMatrix(Matrix4x4 m1, Matrix4x4 m2)
        {
            // Field mRC holds row R, column C; all sixteen are assigned, so none keeps the zero
            // from new Matrix4x4.
            return new Matrix4x4
            {
                m00 = m1.m00 + m2.m00,
                m10 = m1.m10 + m2.m10,
                m20 = m1.m20 + m2.m20,
                m30 = m1.m30 + m2.m30,
                m01 = m1.m01 + m2.m01,
                m11 = m1.m11 + m2.m11,
                m21 = m1.m21 + m2.m21,
                m31 = m1.m31 + m2.m31,
                m02 = m1.m02 + m2.m02,
                m12 = m1.m12 + m2.m12,
                m22 = m1.m22 + m2.m22,
                m32 = m1.m32 + m2.m32,
                m03 = m1.m03 + m2.m03,
                m13 = m1.m13 + m2.m13,
                m23 = m1.m23 + m2.m23,
                m33 = m1.m33 + m2.m33
            };
        }

        /// <summary>
        ///     Returns the product of a matrix with a scalar
        /// </summary>
        public static Matrix4x4 MulitplyWithScalar(Matrix4x4 m, float scalar)
        {
            // A scalar of 0 gives the all-zero matrix, not identity, and the bottom row is scaled
            // too, so an affine matrix's 0,0,0,1 row becomes 0,0,0,scalar.
            return new Matrix4x4
            {
                m00 = m.m00 * scalar,
                m10 = m.m10 * scalar,
                m20 = m.m20 * scalar,
                m30 = m.m30 * scalar,
                m01 = m.m01 * scalar,
                m11 = m.m11 * scalar,
                m21 = m.m21 * scalar,
                m31 = m.m31 * scalar,
                m02 = m.m02 * scalar,
                m12 = m.m12 * scalar,
                m22 = m.m22 * scalar,
                m32 = m.m32 * scalar,
                m03 = m.m03 * scalar,
                m13 = m.m13 * scalar,
                m23 = m.m23 * scalar,
                m33 = m.m33 * scalar
            };
        }

        public static string ToStringG17(this Matrix4x4 m)
        {
            // G17 requests up to 17 significant digits per entry.
            return m.ToString("G17");
        }
    }
}
