using System;
using UnityEngine;
using MathNet.Numerics.LinearAlgebra.Single;

namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// What one side (up or down) of a <see cref="BrickConnection"/> keeps between solver passes:
    /// its iterative force estimate, the displacement from shed excessive load, the spring
    /// constants and the cached stiffness matrices (null until computed).
    /// </summary>
    [Serializable]
    public class BrickConnectionData
    {
        public Vector6 iterativeForceTorque;
        public Vector6 displacementFromExcessiveForce;

        public float linSpringConstant;
        public Vector3 rotSpringConstant;

        public DenseMatrix brickDisplace2CoMForce;
        public DenseMatrix brickDisplace2ConnectionForce;
        public DenseMatrix brickDisplace2ConnectionForceWithoutNeighbour;

        public void ResetIterativeData()
        {
            iterativeForceTorque = Vector6.zero;
            displacementFromExcessiveForce = Vector6.zero;
        }

        public void ResetMatrices()
        {
            brickDisplace2CoMForce = null;
            brickDisplace2ConnectionForce = null;
            brickDisplace2ConnectionForceWithoutNeighbour = null;
        }

        /// <summary>
        /// The linear displacement over the allowed one; values above 1 mean broken, 0 when no limit is set.
        /// </summary>
        public float GetPositionDisplacementBreakValue(PhysicsParameters physicsParams)
        {
            if (physicsParams.allowConnectionPositionDisplacement <= 0)
                return 0;
            return displacementFromExcessiveForce.lin.magnitude / physicsParams.allowConnectionPositionDisplacement;
        }

        /// <summary>
        /// The rotational displacement over the allowed one; values above 1 mean broken, 0 when no limit is set.
        /// </summary>
        public float GetRotationDisplacementBreakValue(PhysicsParameters physicsParams)
        {
            if (physicsParams.allowConnectionRotationDisplacement <= 0)
                return 0;
            return displacementFromExcessiveForce.rot.magnitude / physicsParams.allowConnectionRotationDisplacement;
        }
    }
}
