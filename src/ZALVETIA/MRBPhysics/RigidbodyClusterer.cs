using System;
using UnityEngine;

namespace ZALVETIA.MRBPhysics
{
   public class RigidbodyClusterer
   {
      private float accumulatedMass = 0f;
      /// <summary>
      /// Stores the mass-weighted sum of positions; CenterOfMass divides by the total mass, so it
      /// is NaN before any body is added.
      /// </summary>
      private Vector3 accumulatedCenterOfMass = Vector3.zero;
      private Matrix4x4 accumulatedInertiaTensor = Matrix4x4.zero;

      /// <summary> Get mass value </summary>
      public float Mass => accumulatedMass;

      /// <summary> Get center of mass value </summary>
      public Vector3 CenterOfMass => accumulatedCenterOfMass / accumulatedMass;

      /// <summary> Get inertia tensor </summary>
      public Matrix4x4 InertiaTensor { get; private set; }

      /// <summary> Get sorted eigenvalues of inertia tensor (temporary variable for potential debugging) </summary>
      public Vector3 InertiaTensorEigenvalues { get; private set; }

      /// <summary> Get rotation of the cluster </summary>
      public Quaternion InertiaTensorRotation { get; private set; }

      public void Clear()
      {
         accumulatedMass = 0f;
         accumulatedCenterOfMass = Vector3.zero;
         accumulatedInertiaTensor = Matrix4x4.zero;

         InertiaTensor = new Matrix4x4();
         InertiaTensorEigenvalues = new Vector3();
         InertiaTensorRotation = new Quaternion();
      }

      public void AddRigidbody(float mass, Vector3 position, Quaternion rotation,
         Matrix4x4 localInertiaTensor_CoM)
      {
         // Calculate mass and center of mass
         accumulatedMass += mass;
         // Each body's inertia is rotated into cluster space and shifted by the parallel axis
         // theorem to the origin before summing.
         accumulatedCenterOfMass += position * mass;

         // Calculate inertia tensor around center of cluster
         var translatedLocalInertiaTensor =
            MRBMathHelper.TranslateInertiaTensor(
               MRBMathHelper.RotateInertiaTensor(localInertiaTensor_CoM, rotation),
               position, mass);

         accumulatedInertiaTensor =
            ZALVETIA.Essentials.Math.MatrixHelper.AddMatrix(accumulatedInertiaTensor, translatedLocalInertiaTensor);

         // Required for not leaving the z axis blank.
         accumulatedInertiaTensor[3, 3] = 1f;
      }

      /// <summary>
      /// Must run after all AddRigidbody calls; it moves the summed tensor from the origin to the
      /// cluster's center of mass and diagonalises it.
      /// </summary>
      public void Compute()
      {
         InertiaTensor =
            MRBMathHelper.InverseTranslateInertiaTensor(accumulatedInertiaTensor, CenterOfMass, Mass);

         MRBMathHelper.GetInertiaTensorRotation(InertiaTensor, out var elementRotation, out var eigenvalues);

         InertiaTensorRotation = elementRotation;
         InertiaTensorEigenvalues = eigenvalues;
      }
   }
}
