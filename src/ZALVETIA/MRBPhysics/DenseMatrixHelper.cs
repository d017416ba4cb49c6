/*
 * Extension and factory helpers for MathNet single-precision DenseMatrix that work directly on its
 * Values array, which stores entries column by column. The in-place add and subtract, the setters
 * and the two hand-written multiplications write into a matrix the caller already owns, while the
 * Create methods allocate a new one. The 6x6 helpers assemble a matrix from four 3x3 blocks, such
 * as the block-diagonal rotation built by Set6x6TransformMatrix.
 */
using MathNet.Numerics.LinearAlgebra.Single;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
    public static class DenseMatrixHelper
    {
        /// <summary>
        /// Works element by element over m's storage, so addM must hold at least as many values.
        /// The result only means a matrix sum when both matrices have the same shape. m is changed
        /// and addM is not.
        /// </summary>
        public static void AddInplace(this DenseMatrix m, DenseMatrix addM)
        {
            float[] mValues = m.Values;
            float[] addMValues = addM.Values;
            for (int i = 0; i < mValues.Length; i++)
                mValues[i] = mValues[i] + addMValues[i];
        }

        /// <summary>
        /// Uses the same element-wise pattern as AddInplace, subtracting subM from m in place.
        /// </summary>
        public static void SubtractInplace(this DenseMatrix m, DenseMatrix subM)
        {
            float[] mValues = m.Values;
            float[] subMValues = subM.Values;
            for (int i = 0; i < mValues.Length; i++)
                mValues[i] = mValues[i] - subMValues[i];
        }

        /// <summary>
        /// Reads only column 0 of vector, so an n-by-1 input gives an n-by-n matrix with those
        /// entries on the diagonal and zeros elsewhere.
        /// </summary>
        public static DenseMatrix CreateDiagonalFromVector(DenseMatrix vector)
        {
            int n = vector.RowCount;
            //n: number of elements
            DenseMatrix result = new DenseMatrix(n, n);
            for (int i = 0; i < n; i++)
            {
                result[i, i] = vector[i, 0];
            }
            return result;

        }

        public static DenseMatrix CreateDiagonalFromVector(Vector3 v)
        {
            DenseMatrix result = new DenseMatrix(3, 3);
            result[0, 0] = v.x;
            result[1, 1] = v.y;
            result[2, 2] = v.z;

            return result;

        }


        /// <summary>
        /// Copies values straight into column-major storage, so values must list column 0 first and
        /// must fit within m's entry count.
        /// </summary>
        public static void SetFromValueArray(this DenseMatrix m, float[] values)
        {
            values.CopyTo(m.Values, 0);
        }

        /// <summary>
        /// Each parameter mRC names row R and column C. They are written in column order to match
        /// storage, so m10 lands at row 1, column 0.
        /// </summary>
        public static void Set3x3(this DenseMatrix m, float m00, float m10, float m20, float m01, float m11, float m21, float m02, float m12, float m22)
        {
            float[] values = m.Values;
            values[0] = m00;
            values[1] = m10;
            values[2] = m20;
            values[3] = m01;
            values[4] = m11;
            values[5] = m21;
            values[6] = m02;
            values[7] = m12;
            values[8] = m22;
        }

        /// <summary>
        /// Block layout is m00 top-left, m10 bottom-left, m01 top-right and m11 bottom-right. Each
        /// run of six values is one full column: the first three rows come from the upper block and
        /// the last three from the lower one.
        /// </summary>
        public static void Set6x6From3x3(this DenseMatrix m, DenseMatrix m00, DenseMatrix m10, DenseMatrix m01, DenseMatrix m11)
        {
            float[] values = m.Values;

            values[0] = m00[0, 0];
            values[1] = m00[1, 0];
            values[2] = m00[2, 0];
            values[3] = m10[0, 0];
            values[4] = m10[1, 0];
            values[5] = m10[2, 0];
            values[6] = m00[0, 1];
            values[7] = m00[1, 1];
            values[8] = m00[2, 1];
            values[9] = m10[0, 1];
            values[10] = m10[1, 1];
            values[11] = m10[2, 1];
            values[12] = m00[0, 2];
            values[13] = m00[1, 2];
            values[14] = m00[2, 2];
            values[15] = m10[0, 2];
            values[16] = m10[1, 2];
            values[17] = m10[2, 2];

            values[18] = m01[0, 0];
            values[19] = m01[1, 0];
            values[20] = m01[2, 0];
            values[21] = m11[0, 0];
            values[22] = m11[1, 0];
            values[23] = m11[2, 0];
            values[24] = m01[0, 1];
            values[25] = m01[1, 1];
            values[26] = m01[2, 1];
            values[27] = m11[0, 1];
            values[28] = m11[1, 1];
            values[29] = m11[2, 1];
            values[30] = m01[0, 2];
            values[31] = m01[1, 2];
            values[32] = m01[2, 2];
            values[33] = m11[0, 2];
            values[34] = m11[1, 2];
            values[35] = m11[2, 2];
        }

        /// <summary>
        /// Uses the same block layout as Set6x6From3x3, but writes it into a newly allocated matrix
        /// built on the given column-major array.
        /// </summary>
        public static DenseMatrix Create6x6From3x3(DenseMatrix m00, DenseMatrix m10, DenseMatrix m01, DenseMatrix m11)
        {
            var result = new DenseMatrix(6, 6, new float[]
            {
                m00[0, 0],m00[1, 0],m00[2, 0],m10[0, 0],m10[1, 0],m10[2, 0],m00[0, 1],m00[1, 1],m00[2, 1],m10[0, 1],m10[1, 1],m10[2, 1],m00[0, 2],m00[1, 2],m00[2, 2],m10[0, 2],m10[1, 2],m10[2, 2],
                m01[0, 0],m01[1, 0],m01[2, 0],m11[0, 0],m11[1, 0],m11[2, 0],m01[0, 1],m01[1, 1],m01[2, 1],m11[0, 1],m11[1, 1],m11[2, 1],m01[0, 2],m01[1, 2],m01[2, 2],m11[0, 2],m11[1, 2],m11[2, 2]
            }
            );

            return result;
        }

        public static void Set6x6TransformMatrix(this DenseMatrix M, Transform from, Transform to)
        {
            // This relative rotation takes a vector expressed in from's local axes into to's local
            // axes.
            Quaternion diff = Quaternion.Inverse(to.rotation) * from.rotation;

            Matrix4x4 rot = UnityEngine.Matrix4x4.Rotate(diff);
            // The matrix is block-diagonal: the same 3x3 rotation fills the top-left and
            // bottom-right blocks and the off-diagonal blocks are zero, so both halves of a
            // 6-vector are rotated alike.
            M.SetFromValueArray(new float[]{rot.m00,rot.m10,rot.m20,0,0,0,rot.m01,rot.m11,rot.m21,0,0,0,rot.m02,rot.m12,rot.m22,0,0,0,
                0,0,0,rot.m00, rot.m10, rot.m20,0,0,0,rot.m01, rot.m11, rot.m21 ,0,0,0,rot.m02, rot.m12, rot.m22});


        }

        // handcrafted simple multiplication
        public static void MultiplySimple(this DenseMatrix m, DenseMatrix right, DenseMatrix result)
        {
            // Computes result = m × right. All three matrices must be square and of the same size,
            // because the inner length and the strides come from result.RowCount. result must also
            // be a separate matrix from m and right, since it is overwritten while they are still
            // being read.
            float[] resultValues = result.Values;
            var rightValues = right.Values;
            var mValues = m.Values;
            int rows = result.RowCount;
            int columns = result.ColumnCount;
            int index = 0;
            for (int c = 0; c < columns; c++)
            {
                for (int i = 0; i < rows; i++)
                {
                    float dot = 0;
                    // k walks row i of m, stepping by rows in column-major storage, while j walks
                    // column c of right through consecutive entries.
                    int k = i;
                    int j = c * rows;
                    for (int x = 0; x < result.RowCount; x++)
                    {
                        dot = dot + mValues[k] * rightValues[j];
                        k += rows;
                        j++;
                    }
                    resultValues[index++] = dot;
                }
            }

        }

        // handcrafted simple multiplication
        public static void MultiplyTransposedSimple(this DenseMatrix m, DenseMatrix right, DenseMatrix result)
        {
            // Computes result = m × rightᵀ, with the same square, same-size and separate-result
            // preconditions as MultiplySimple.
            float[] resultValues = result.Values;
            var rightValues = right.Values;
            var mValues = m.Values;
            int rows = result.RowCount;
            int columns = result.ColumnCount;
            int index = 0;

            for (int c = 0; c < columns; c++)
            {
                for (int i = 0; i < rows; i++)
                {
                    float dot = 0;
                    int k = i;
                    // Both k and j step by rows, so they walk row i of m and row c of right. The
                    // dot product of those two rows is entry (i, c) of m times the transpose of
                    // right.
                    int j = c;
                    for (int x = 0; x < result.RowCount; x++)
                    {
                        dot = dot + mValues[k] * rightValues[j];
                        k += rows;
                        j += rows;
                    }
                    resultValues[index++] = dot;
                }
            }
        }
    }

}
