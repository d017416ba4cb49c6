/*
 * Static physics helpers for Unity Matrix4x4 values whose upper-left 3x3 block holds an inertia
 * tensor. They shift a tensor with the parallel-axis rule, rotate it, build one for a box, and
 * split it into principal axes and back through a MathNet symmetric eigen-decomposition. The file
 * also holds formulas for the maximum torque a connection area can carry, exponential smoothing of
 * vectors and a per-component sign clamp.
 */
using UnityEngine;
using MathNet.Numerics.LinearAlgebra.Single;

namespace ZALVETIA.MRBPhysics
{
    public static class MRBMathHelper
    {
        public static Matrix4x4 TranslateInertiaTensor(Matrix4x4 inertiaTensor, Vector3 offset, float m)
        {
            Vector3 o = offset;

            // Applies the parallel-axis rule, I + m(|o|²E − o oᵀ), one column at a time. For
            // example, offset (0,0,2) with m = 3 adds 12 to the xx and yy entries and leaves zz
            // unchanged.
            Matrix4x4 result = new Matrix4x4
                (
                 new Vector4(o.y * o.y + o.z * o.z, -o.x * o.y, -o.x * o.z) * m + inertiaTensor.GetColumn(0),
                 new Vector4(-o.x * o.y, o.x * o.x + o.z * o.z, -o.y * o.z) * m + inertiaTensor.GetColumn(1),
                 new Vector4(-o.x * o.z, -o.y * o.z, o.x * o.x + o.y * o.y) * m + inertiaTensor.GetColumn(2),
                 new Vector4(0, 0, 0, 1)
                );
            return result;
        }

        public static Matrix4x4 InverseTranslateInertiaTensor(Matrix4x4 inertiaTensor, Vector3 offset, float m)
        {
            // Negating the mass subtracts the same term, so this undoes TranslateInertiaTensor for
            // the same offset and mass.
            return TranslateInertiaTensor(inertiaTensor, offset, -m);
        }

        public static Matrix4x4 RotateInertiaTensor(Matrix4x4 inertiaTensor, Quaternion q)
        {
            Matrix4x4 rotation = Matrix4x4.Rotate(q);
            // R I Rᵀ re-expresses the tensor after a rotation by q. InverseRotateInertiaTensor's
            // Rᵀ I R undoes it because R is orthonormal.
            return rotation * inertiaTensor * rotation.transpose;
        }

        public static Matrix4x4 InverseRotateInertiaTensor(Matrix4x4 inertiaTensor, Quaternion q)
        {
            Matrix4x4 rotation = Matrix4x4.Rotate(q);
            return rotation.transpose * inertiaTensor * rotation;
        }


        /// <summary>
        /// Returns the maximum parallel torque that can be transmitted over a connection area, assuming the bricks rotate around their main vertical axis
        /// </summary>

        public static float ComputeMaximumParallelTorqueForDiskConnection(float radius)
        {
            // The value grows with the cube of the radius: radius 1 gives π/3, about 1.047.
            return Mathf.PI * Mathf.Pow(radius, 3) / 3;
        }

        /// <summary>
        /// For example, sides 4 and 2 give 16 × 2 / 4 = 8 in either argument order.
        /// </summary>
        public static float ComputeMaximumParallelTorqueForRectangularConnection(float a, float b)
        {
            // take the larger side as the 'length'
            if (a > b)
                return (a * a * b / 4);
            else
                return (a * b * b / 4);

        }
        /// <summary>
        /// Returns the maximum orthogonal torque that can be transmitted over a connection area, assuming the bricks rotate around their main horizontal axis
        /// </summary>
		public static float ComputeMaximumOrthogonalTorqueForRectangularConnection(float length, float width)
        {

            // Unlike the parallel case, the sides are not swapped, so argument order matters: (4,
            // 2) gives 16 and (2, 4) gives 8.
            return (length * length * width / 2);
        }

        /// <summary>
        /// Returns the inertia tensor if a brick modeled as a box. Box dimension corresponds to width (y), height (z), and depth (x)
        /// </summary>
		public static Matrix4x4 GetInertiaTensorForBox(Vector3 boxDimension, float mass)
        {
            // Off-diagonal entries stay 0 and the bottom-right entry stays 1 from the identity.
            // For example, dimension (1,2,3) with mass 12 gives the diagonal 13, 10, 5.
            Matrix4x4 result = Matrix4x4.identity;
            result[0, 0] = mass / 12 * (boxDimension.y * boxDimension.y + boxDimension.z * boxDimension.z);
            result[1, 1] = mass / 12 * (boxDimension.x * boxDimension.x + boxDimension.z * boxDimension.z);
            result[2, 2] = mass / 12 * (boxDimension.x * boxDimension.x + boxDimension.y * boxDimension.y);
            return result;
        }

        public static Vector3 SmoothVector3(Vector3 oldValue, Vector3 newValue, float deltaTime, float smoothTime)
        {
            // Returning early here also avoids dividing by zero below.
            if (smoothTime == 0)
                return newValue;// dnot smooth if smooth time is 0
            Vector3 deltaValue = newValue - oldValue;
            // Closes a fraction 1 − e^(−Δt/τ) of the gap, which is about 63% when Δt = τ. Toward a
            // fixed target, two steps of Δt close as much as one step of 2Δt, so the result does
            // not depend on how time is split into frames.
            deltaValue *= (1 - Mathf.Exp(-deltaTime / smoothTime));
            return oldValue + deltaValue;
        }

        public static Vector6 SmoothVector6(Vector6 oldValue, Vector6 newValue, float deltaTime, float smoothTime)
        {
            if (smoothTime == 0)
                return newValue;// dnot smooth if smooth time is 0
            Vector6 deltaValue = newValue - oldValue;
            // Applies the same exponential smoothing as SmoothVector3 to all six components at
            // once.
            deltaValue *= (1 - Mathf.Exp(-deltaTime / smoothTime));
            return oldValue + deltaValue;
        }

        static MathNet.Numerics.LinearAlgebra.Matrix<float> _GetMathNetMatrixFromMatrix3x3(Matrix4x4 m)
        {
            // Copies the upper-left 3x3 block, keeping each entry's row and column index, and
            // drops the fourth row and column.
            return MathNet.Numerics.LinearAlgebra.Matrix<float>.Build.DenseOfArray
                (new float[,] {
                    {m.m00,m.m01, m.m02 },
                    {m.m10,m.m11, m.m12 },
                    {m.m20,m.m21, m.m22 }
                });
        }

        static Matrix4x4 _GetMatrix3x3FromMathNetMatrix(MathNet.Numerics.LinearAlgebra.Matrix<float> m)
        {
            // Matrix4x4's constructor takes columns, so entry (r, c) keeps its place and the rest
            // is filled as identity.
            return new Matrix4x4(new Vector4(m[0, 0], m[1, 0], m[2, 0], 0), new Vector4(m[0, 1], m[1, 1], m[2, 1], 0), new Vector4(m[0, 2], m[1, 2], m[2, 2], 0), new Vector4(0, 0, 0, 1));
        }


        public static void GetInertiaTensorRotation(Matrix4x4 tensor, out Quaternion rot, out Vector3 eigenValues)
        {
            // tensor should be a symmetric matrix

            var m = _GetMathNetMatrixFromMatrix3x3(tensor);
            // The decomposition is symmetric, so the eigenvalues are real and the eigenvectors
            // orthogonal. The imaginary parts are dropped below.
            MathNet.Numerics.LinearAlgebra.Factorization.Evd<float> evd = m.Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            var evs = evd.EigenValues;

            eigenValues = new Vector3((float)evs[0].Real, (float)evs[1].Real, (float)evs[2].Real);
            Matrix4x4 evec = _GetMatrix3x3FromMathNetMatrix(evd.EigenVectors);
            // The eigenvectors are the columns of evec, and eigenvalue i belongs to column i.
            // Unity's rotation property turns that 3x3 block into a quaternion for the principal
            // axes.
            rot = evec.rotation;

        }

        public static Matrix4x4 GetInertiaTensorFromRotation(Quaternion rot, Vector3 eigenValues)
        {
            var diag = Matrix4x4.Scale(eigenValues);
            var r = Matrix4x4.Rotate(rot);
            // Rebuilds R D Rᵀ from the principal axes and moments, which reverses
            // GetInertiaTensorRotation.
            var result = r * diag * r.transpose;
            return result;
        }



        public static void ClampVector3ToSameDirection(ref Vector3 v, Vector3 dir)
        {
            // Mathf.Sign returns 1 for 0, so a component is zeroed only when it and dir's
            // component are both nonzero with opposite signs. For example, v (−2,−3,5) with dir
            // (1,−1,0) becomes (0,−3,5).
            if (Mathf.Sign(dir.x * v.x) < 0)
                v.x = 0;
            if (Mathf.Sign(dir.y * v.y) < 0)
                v.y = 0;
            if (Mathf.Sign(dir.z * v.z) < 0)
                v.z = 0;



        }



    }

}
