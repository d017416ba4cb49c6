/*
 * Hooks into the zoom's desired-distance post-process chain while enabled. It lengthens the
 * distance so the camera position stays at least minOffsetFromBounds outside the target mover's
 * world bounds.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class Cinemachine_CameraZoom_DistanceToBounds : InitializationBehaviour
    {
        #region Fields
        [SerializeField]
        Cinemachine_CameraZoom cameraZoom;
        [SerializeField]
        Cinemachine_CameraTargetMover targetMover;
        [SerializeField]
        private float minOffsetFromBounds = 100; 
        #endregion

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            cameraZoom.desiredDistancePostProcess += CameraZoom_desiredDistancePostProcess;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            cameraZoom.desiredDistancePostProcess -= CameraZoom_desiredDistancePostProcess;
        }

        float CameraZoom_desiredDistancePostProcess(float distance)
        {
            if (cameraZoom == null || targetMover == null)
            {
                return distance;
            }

            var worldBounds = targetMover.WorldBounds;
            // Casts forward from a point 5000 units behind the camera position, which lies
            // distance units behind the target, so the hit distance minus 5000 measures from the
            // camera position.
            if (!worldBounds.IntersectRay(new Ray(targetMover.transform.position + transform.forward * (-5000 - distance), transform.forward), out var dist))
            {
                // When the ray misses the bounds, the distance passes through unchanged.
                return distance;
            }

            dist -= 5000;
            if (dist > minOffsetFromBounds)
            {
                return distance;
            }
            // For example, distance 3000 with a hit at 5050 gives a gap of 50; with an offset of
            // 100, the result is 3050.
            return distance + (minOffsetFromBounds - dist);
        }
    }
}
