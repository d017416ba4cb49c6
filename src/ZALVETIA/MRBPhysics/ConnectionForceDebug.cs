/*
 * Inspector settings for visualizing connection forces and torques: value ranges, gizmo size, text
 * color, per-axis toggles and a torque display mode. No drawing logic is declared in this class
 * itself.
 */
using ZALVETIA.Essentials;
using MathNet.Numerics.LinearAlgebra;
using Shapes;
using UnityEngine;

// ReSharper disable Unity.PreferAddressByIdToGraphicsParams

namespace ZALVETIA.MRBPhysics
{
    public class ConnectionForceDebug : InitializationBehaviour
    {
        public bool active = true;

        public float maxForceRange = 1;
        public float maxTorqueRange = 1;
        public float gizmoRadius = 5;
        public bool showIterativeError;
        public bool showBreakValue;
        public bool onlySelectedBrick;
        public Color textColor = Color.magenta;

        public bool showXForce = true;
        public bool showYForce = true;
        public bool showZForce = true;

        public ShowTorqueOptions showTorque = ShowTorqueOptions.ReducedLocal;
        public bool showAsText = true;
        public bool showValuesPerArea = true;
        public bool showBlockedTorques = true;

        /// <summary>
        /// Chooses how torque is shown: not at all, in world space at the surface center, or in a
        /// reduced local form.
        /// </summary>
        [System.Serializable]
        public enum ShowTorqueOptions
        {
            Off,
            WorldSpaceAtSurfaceCenter,
            ReducedLocal,
        }
    }
}
