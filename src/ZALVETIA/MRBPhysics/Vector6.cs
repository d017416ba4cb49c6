using System;
using ZALVETIA.Essentials.Math;
using UnityEngine;
using System.Globalization;

using MathNet.Numerics.LinearAlgebra.Single;

namespace ZALVETIA.MRBPhysics
{
   /* WARNING:
    *   The MRB library uses floats instead of doubles
    *   as 32 bit floating point data is faster to process
    *   on most GPU platforms (for the Unity time being).
    */

   /// <summary>Helper structure to handle 6 parameter vectors.
   /// Object orientated approach over a MathNet.Numerics DenseMatrix of size 6x1 to make coding the MRB physics easier.</summary>
   public struct Vector6 : IEquatable<Vector6>, IFormattable
   {
      public static readonly Vector6 zero = new Vector6(Vector3.zero, Vector3.zero);
      
      public Vector3 lin;
      public Vector3 rot;

      /// <summary>
      /// Parameter names follow the force/torque reading: lin holds force, rot holds torque.
      /// </summary>
      public Vector6(Vector3 force, Vector3 torque)
      {
         lin = force;
         rot = torque;
      }

      /// <summary>Constructs a new instance from a float array</summary>
      public Vector6(float[] ftarray)
      {
         // Array layout is linear x, y, z then rotational x, y, z; at least six elements are
         // required.
         lin.x = ftarray[0];
         lin.y = ftarray[1];
         lin.z = ftarray[2];
         rot.x = ftarray[3];
         rot.y = ftarray[4];
         rot.z = ftarray[5];
      }

      /// <summary>Constructs a new instance from a MathNet dense matrix</summary>
      public Vector6(DenseMatrix m)
      {
         // Reads the backing values of a 6x1 matrix in the same linear-then-rotational order.
         var values = m.Values;
         lin.x = values[0];
         lin.y = values[1];
         lin.z = values[2];
         rot.x = values[3];
         rot.y = values[4];
         rot.z = values[5];
      }


      public Vector6(float linX, float linY, float linZ, float rotX, float rotY, float rotZ)
      {
         lin.x = linX;
         lin.y = linY;
         lin.z = linZ;

         rot.x = rotX;
         rot.y = rotY;
         rot.z = rotZ;
      }

      /// <summary>Override Object.Equals</summary>
      public override bool Equals(object other)
      {
         if (!(other is Vector6))
            return false;

         var vector = (Vector6) other;
         return Equals(vector);
      }

      /// <summary>Override IEquatable.Equals</summary>
      public bool Equals(Vector6 other)
      {
         // Exact component equality, unlike the == operator, which uses Unity's approximate
         // Vector3 comparison.
         return lin.Equals(other.lin) &&
                rot.Equals(other.rot);
      }

      /// <summary>Override Object.GetHashCode</summary>
      public override int GetHashCode()
      {
         // XOR combine: swapping lin and rot yields the same hash.
         return lin.GetHashCode() ^ rot.GetHashCode();
      }

      /// <summary>Override Object.ToString</summary>
      public override string ToString()
      {
         return "Force=(" + lin.x.ToString(CultureInfo.InvariantCulture) +
                "," + lin.y.ToString(CultureInfo.InvariantCulture) +
                "," + lin.z.ToString(CultureInfo.InvariantCulture) +
                ") Torque=(" + rot.x.ToString(CultureInfo.InvariantCulture) +
                "," + rot.y.ToString(CultureInfo.InvariantCulture) +
                "," + rot.z.ToString(CultureInfo.InvariantCulture) + ")";
      }

      /// <summary>
      /// Format and provider are ignored; output always uses the invariant culture.
      /// </summary>
      public string ToString(string format, IFormatProvider formatProvider)
      {
         return ToString();
      }
      
      /// <summary>Adds two spatial vectors</summary>
      public static Vector6 operator +(Vector6 a, Vector6 b)
      {
         return new Vector6(a.lin + b.lin, a.rot + b.rot);
      }

      /// <summary>Negates a spatial vector</summary>
      public static Vector6 operator -(Vector6 a)
      {
         return new Vector6(-a.lin, -a.rot);
      }

      /// <summary>Subtracts one spatial vector from another</summary>
      public static Vector6 operator -(Vector6 a, Vector6 b)
      {
         return new Vector6(a.lin - b.lin, a.rot - b.rot);
      }

      /// <summary>Multiplies one force/torque vector by a scalar</summary>
      public static Vector6 operator *(float d, Vector6 a)
      {
         return new Vector6(a.lin * d, a.rot * d);
      }

      /// <summary>Multiplies one force/torque vector by a scalar</summary>
      public static Vector6 operator *(Vector6 a, float d)
      {
         return new Vector6(a.lin * d, a.rot * d);
      }

      /// <summary>Divides one force/torque vector by a scalar</summary>
      public static Vector6 operator /(Vector6 a, float d)
      {
         return new Vector6(a.lin / d, a.rot / d);
      }

      /// <summary>Returns true if the two vectors are (nearly) equal</summary>
      public static bool operator ==(Vector6 lhs, Vector6 rhs)
      {
         return lhs.lin == rhs.lin && lhs.rot == rhs.rot;
      }

      /// <summary>Returns true if the two vectors are not (nearly) equal</summary>
      public static bool operator !=(Vector6 lhs, Vector6 rhs)
      {
         return lhs.lin != rhs.lin || lhs.rot != rhs.rot;
      }


      /// <summary>Translates a force/torque vector from position 'from' to position 'to'</summary>
      public Vector6 TranslateForceAndTorque(Vector3 positionFrom, Vector3 positionTo)
      {
         // Moving the point of application keeps the force and adds the moment arm cross force,
         // e.g. arm (1,0,0) with force (0,1,0) adds torque (0,0,1).
         return new Vector6(lin, rot + Vector3.Cross(positionFrom - positionTo, lin));
      }


      /// <summary>Transforms direction from local space to world space according to the Transform</summary>
      public Vector6 TransformDirection(Transform t)
      {
         return new Vector6(t.TransformDirection(lin), t.TransformDirection(rot));
      }

      /// <summary>Transforms direction from world space to local space according to the Transform</summary>
      public Vector6 InverseTransformDirection(Transform t)
      {
         return new Vector6(t.InverseTransformDirection(lin), t.InverseTransformDirection(rot));
      }

      
      #region Vector any method
      /// <summary>
      /// Relative tolerance scaled by the larger magnitude; two zero vectors pass, but any nonzero
      /// vector compared to zero fails.
      /// </summary>
      private static bool _Vector3Approximate(Vector3 v, Vector3 w, float epsilon = 1E-06f)
      {
         var maxMagnitude = Mathf.Max(v.magnitude, w.magnitude);
         return (v - w).magnitude <= epsilon * maxMagnitude;
      }

      /// <summary>Checks if this spatial vector approximates another spatial vector (treats both vectors as a whole, not per component).</summary>
      public bool Approximates(Vector6 ft, float epsilon = 1E-06f)
      {
         return
            _Vector3Approximate(lin, ft.lin, epsilon) &&
            _Vector3Approximate(rot, ft.rot, epsilon);
      }
      #endregion

      #region Matrix methods
      /// <summary>Returns a new dense matrix of 6x1 dimensions</summary>
      public DenseMatrix ToDenseMatrix()
      {
         return new DenseMatrix(6, 1,
            new[] {lin.x, lin.y, lin.z, rot.x, rot.y, rot.z});
      }

      /// <summary>Returns a new instance based on the dense matrix</summary>
      public static Vector6 CreateFromDenseMatrix(DenseMatrix ft)
      {
         return new Vector6(ft.Values);
      }

      /// <summary>Sets this instance from the dense matrix</summary>
      public void FromDenseMatrix(DenseMatrix m)
      {
         var v = m.Values;
         lin.x = v[0];
         lin.y = v[1];
         lin.z = v[2];
         rot.x = v[3];
         rot.y = v[4];
         rot.z = v[5];
      }

      /// <summary>Writes this instance into the dense matrix</summary>
      public void SetDenseVector(DenseMatrix m)
      {
         var v = m.Values;
         v[0] = lin.x;
         v[1] = lin.y;
         v[2] = lin.z;
         v[3] = rot.x;
         v[4] = rot.y;
         v[5] = rot.z;
      }
      #endregion
        
      /// <summary>Interpolates linear forces and angular torques from one force/torque vector to another</summary>
      public static Vector6 Lerp(Vector6 ftFrom, Vector6 ftTo, float t)
      {
         return new Vector6(
            Vector3.Lerp(ftFrom.lin, ftTo.lin, t),
            Vector3.Lerp(ftFrom.rot, ftTo.rot, t));
      }

      /// <summary> Returns whether the position or the rotation contains any NaN values</summary>
      public bool IsAnyNaN()
      {
         return Vector3Helper.IsAnyNaN(lin) || Vector3Helper.IsAnyNaN(rot);
      }
   }
}
