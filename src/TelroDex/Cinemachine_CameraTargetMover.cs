/*
 * Moves a camera target away from its rest position in response to pan input, then pulls it back
 * and keeps it within limits. Pan deltas in screen pixels become a world-space offset by
 * intersecting two camera rays with a plane through the target that faces the camera. LateUpdate
 * adds any outside moves of the transform and eases or snaps the offset toward zero when
 * recentering is due and no pan is held. It then clamps the offset to a box and/or a capsule and
 * writes the result as the local position. The input handler and LateUpdate share the offset and
 * lastPosition; enabling subscribes to the pan events, and disabling unsubscribes, clears the
 * offset and puts the target back at rest.
 */
using Cinemachine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;
using UnityEngine;
using Color = UnityEngine.Color;
using Image = UnityEngine.UI.Image;

namespace TelroDex
{
    /// <summary>
    /// Execution order 1 makes this component's callbacks run after scripts left at the default
    /// order of 0.
    /// </summary>
    [DefaultExecutionOrder(1)]
    public class Cinemachine_CameraTargetMover : ACinemachineCameraInputHandler
    {
        [SerializeField]
        private float recenterTime = 0.25f;

        [SerializeField]
        private float maxOffsetMagnitudePercentScreenWidth = 0.2f;

        [SerializeField]
        private bool scaleBoundsWithDistance = true;

        /// <summary>
        /// When set, this transform's world position replaces the rest position captured in
        /// AwakeEx.
        /// </summary>
        [SerializeField]
        [Header("Optional")]
        [Tooltip("if not set recenter position will get calculated in onEnable")]
        private Transform targetInitialPosition;

        [SerializeField]
        private Vector3 capsuleAxis_LS = Vector3.up;
        [SerializeField]
        [Header("Clamp SS")]
        private bool clampOffsetMagnitude;

        [SerializeField]
        [Header("Bounds Clamp WS")]
        private bool clampBounds;

        /// <summary>
        /// A box in this transform's local space that is used only when clampBounds is on.
        /// </summary>
        [SerializeField]
        private Bounds localBounds;
        [SerializeField]
        private float _capsuleRadius = 10f;
        [SerializeField]
        private float _capsuleHeight = 20f;
        [SerializeField]
        private bool scaleCapsuleWithDistance = true;
        [SerializeField]
        [Header("Capsule Clamp WS")]
        private bool clampCapsule;
        [SerializeField]
        private Vector3 _capsuleCenter_LS;

        [SerializeField]
        [Header("Scale Bounds or Capsule")]
        private float referenceDistance = 750f;

        private bool panAxisActive;
        /// <summary>
        /// Accumulated world-space displacement from the rest position, changed by pan input,
        /// outside moves, recentering and clamping.
        /// </summary>
        private Vector3 targetOffset_WS;
        private Vector3 recenterVelocity;
        private Transform targetParent;
        private Vector3 _targetInitialPosition_LS;
        /// <summary>
        /// The local position this script last wrote, so any difference on the next frame means
        /// something else moved the transform.
        /// </summary>
        private Vector3 lastPosition;
        internal Bounds WorldBounds
        {
            get
            {
                Vector3 size_LS = localBounds.size;
                Vector3 p;
                // While playing, the centre is shifted by rest minus current local position, so
                // the box stays at the rest point instead of moving with the target.
                p = Application.isPlaying ? TargetInitialPosition_LS - transform.localPosition : Vector3.zero;
                Vector3 center_LS = p + localBounds.center;
                if (Application.isPlaying && scaleBoundsWithDistance)
                {
                    var outputCam = CinemachineCore.Instance.GetActiveBrain(0).OutputCamera;

                    float distance = (transform.position - outputCam.transform.position).magnitude;
                    // At distance 375 with referenceDistance 750 and 60 degrees FOV, the factor is
                    // 0.5 - 1 = -0.5, which becomes 0.5, and the size doubles. At 750 or beyond
                    // the factor is 1 and the size is unchanged. At 120 degrees FOV the same
                    // distance gives 0.75, a 1.33x size. With FOV at or above 60 the size never
                    // shrinks.
                    float valueScale = Mathf.InverseLerp(0, referenceDistance, distance) - 1;
                    // scale down the bounds if the fov is > 60
                    valueScale /= (outputCam.fieldOfView / 60);
                    valueScale++;

                    // A factor that is zero or negative, for example at distance 0 with a
                    // 60-degree FOV, is floored at 0.1, which gives 10x the size.
                    size_LS /= Mathf.Max(0.1f, valueScale);
                }

                return transform.TransformBounds(new Bounds(center_LS, size_LS));
            }
        }
        private Vector3 CapsuleCenter_LS
        {
            get
            {
                Vector3 p;
                // The capsule centre is anchored to the rest point in the same way as the box
                // centre in WorldBounds.
                p = Application.isPlaying ? TargetInitialPosition_LS - transform.localPosition : Vector3.zero;
                return p + _capsuleCenter_LS;
            }
        }
        private float CapsuleRadius
        {
            get
            {
                // The radius is scaled the same way as the box size in WorldBounds.
                if (Application.isPlaying && scaleCapsuleWithDistance)
                {
                    var outputCam = CinemachineCore.Instance.GetActiveBrain(0).OutputCamera;

                    float distance = (transform.position - outputCam.transform.position).magnitude;
                    float valueScale = Mathf.InverseLerp(0, referenceDistance, distance) - 1;
                    // scale down the bounds if the fov is > 60
                    valueScale /= (outputCam.fieldOfView / 60);
                    valueScale++;

                    return _capsuleRadius / Mathf.Max(0.1f, valueScale);
                }
                return _capsuleRadius;
            }
        }
        private float CapsuleHeight
        {
            get
            {
                // The height uses the same distance and FOV scaling as the radius.
                if (Application.isPlaying && scaleCapsuleWithDistance)
                {
                    var outputCam = CinemachineCore.Instance.GetActiveBrain(0).OutputCamera;

                    float distance = (transform.position - outputCam.transform.position).magnitude;
                    float valueScale = Mathf.InverseLerp(0, referenceDistance, distance) - 1;
                    // scale down the bounds if the fov is > 60
                    valueScale /= (outputCam.fieldOfView / 60);
                    valueScale++;

                    return _capsuleHeight / Mathf.Max(0.1f, valueScale);
                }
                return _capsuleHeight;
            }
        }
        private Vector3 TargetInitialPosition_LS
        {
            get
            {
                // The reference transform's world position is converted into parent space. Without
                // a parent, world and local space are the same, so the position is used as it is.
                if (targetInitialPosition != null)
                {
                    if (targetParent != null)
                    {
                        return targetParent.InverseTransformPoint(targetInitialPosition.position);
                    }
                    return targetInitialPosition.position;
                }
                return _targetInitialPosition_LS;
            }
        }
        private Vector3 TargetInitialPosition_WS
        {
            get
            {
                // Converts the local rest position back to world space, which is the same point
                // when there is no parent.
                if (targetParent != null)
                {
                    return targetParent.TransformPoint(TargetInitialPosition_LS);
                }
                return TargetInitialPosition_LS;
            }
        }

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            // The rest position is whatever local position the target has after the base AwakeEx
            // finishes.
            _targetInitialPosition_LS = transform.localPosition;
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            cameraInputDelegator.Pan += CameraInputDelegator_AxisUpdate;
            cameraInputDelegator.PanAxisActiveChange += CameraInputDelegator_AxisActiveChange;
            // The pan flag and lastPosition are reset so that stale state cannot block recentering
            // and the current position is not counted as an outside move.
            panAxisActive = false;
            // The parent is cached here, so reparenting while enabled takes effect only after the
            // component is enabled again.
            targetParent = transform.parent;
            lastPosition = transform.localPosition;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            cameraInputDelegator.Pan -= CameraInputDelegator_AxisUpdate;
            cameraInputDelegator.PanAxisActiveChange -= CameraInputDelegator_AxisActiveChange;
            targetOffset_WS = Vector3.zero;

            // Disabling drops all panning and snaps the target back to its rest position.
            transform.localPosition = TargetInitialPosition_LS;
        }

        private void CameraInputDelegator_AxisActiveChange(bool active)
        {
            panAxisActive = active;
        }

        private void CameraInputDelegator_AxisUpdate(Vector2 axisDelta)
        {
            UpdateInputTime();

            var cam = CinemachineCore.Instance.GetActiveBrain(0).OutputCamera;

            Ray screenCenterRay_WS = cam.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2));

            Ray offsetRay_WS = cam.ScreenPointToRay(
                new Vector3(Screen.width / 2 + axisDelta.x, Screen.height / 2 + axisDelta.y));


            // The plane passes through the target and faces along the camera-to-target direction.
            // Both rays hit it at the target's depth, so the gap between the hit points is the
            // world motion that appears as axisDelta pixels there.
            Plane cameraCenterPlane = new Plane((transform.position - cam.transform.position), transform.position);
            cameraCenterPlane.Raycast(screenCenterRay_WS, out float centerDist);
            cameraCenterPlane.Raycast(offsetRay_WS, out float offsetDist);
            Vector3 offset = offsetRay_WS.origin + offsetRay_WS.direction * offsetDist -
                (screenCenterRay_WS.origin + screenCenterRay_WS.direction * centerDist);

            targetOffset_WS += offset;

            // Compares the rest point and the offset point on screen; for example, 480 pixels
            // against a 384-pixel limit scales the offset by 0.8.
            if (clampOffsetMagnitude)
            {
                Vector3 point = TargetInitialPosition_WS;
                Vector2 offsetScreenPos = cam.WorldToScreenPoint(point + targetOffset_WS).XY();
                Vector2 originScreenPos = cam.WorldToScreenPoint(point).XY();
                Vector2 screenOffset = offsetScreenPos - originScreenPos;
                float magnitude = screenOffset.magnitude;
                float maxScreenOffset = maxOffsetMagnitudePercentScreenWidth * (float)Screen.width;
                if (magnitude > maxScreenOffset)
                {
                    targetOffset_WS *= (maxScreenOffset / magnitude);
                }
            }
        }

        private void LateUpdate()
        {
            // Outside moves of the transform are converted into world space and added to the
            // offset, so they are kept instead of being overwritten below.
            if(lastPosition != transform.localPosition)
            {
                Vector3 offset = targetParent != null ? targetParent.TransformVector(transform.localPosition - lastPosition) : transform.localPosition - lastPosition;
                targetOffset_WS += offset;
                UpdateInputTime();
            }

            // Recentering stops once the offset is 0.1 world units or less, so a small remainder
            // can stay. In the other branch the damping velocity is cleared so the next recenter
            // starts from rest.
            if (ShouldRecenter && !panAxisActive && targetOffset_WS.magnitude > 0.1f)
            {
                if (RecenterMode.HasFlag(Camera_InputDelegator.RecenterFlags.SnapPosition))
                {
                    targetOffset_WS = Vector3.zero;
                    recenterVelocity = Vector3.zero;
                }
                else
                {
                    // SmoothDamp moves the offset toward zero over roughly recenterTime seconds.
                    targetOffset_WS = Vector3.SmoothDamp(targetOffset_WS, Vector3.zero, ref recenterVelocity, recenterTime);
                }
            }
            else
            {
                recenterVelocity = Vector3.zero;
            }

            if (clampBounds)
            {
                Bounds bounds_WS = WorldBounds;
                Vector3 initialPos_WS = TargetInitialPosition_WS;
                Vector3 desiredPos_WS = initialPos_WS + targetOffset_WS;
                // Clamps each world axis of the desired position into the box, then rebuilds the
                // offset from the clamped point.
                desiredPos_WS = new Vector3(Mathf.Clamp(desiredPos_WS.x, bounds_WS.min.x, bounds_WS.max.x), Mathf.Clamp(desiredPos_WS.y, bounds_WS.min.y, bounds_WS.max.y), Mathf.Clamp(desiredPos_WS.z, bounds_WS.min.z, bounds_WS.max.z));
                targetOffset_WS = desiredPos_WS - initialPos_WS;
            }
            // The capsule runs after the box, so its result wins where the two limits disagree.
            if (clampCapsule)
            {
                Vector3 initialPos_WS = TargetInitialPosition_WS;
                Vector3 desiredPos_WS = initialPos_WS + targetOffset_WS;
                // The capsule test happens in this transform's local space, the same space as
                // capsuleAxis_LS and CapsuleCenter_LS, and GeometryHelper's result is mapped back
                // to world space.
                Vector3 desiredPos_capsuleRelative_LS = transform.InverseTransformPoint(desiredPos_WS);
                GeometryHelper.GetNearestPointInCapsule(desiredPos_capsuleRelative_LS, capsuleAxis_LS, CapsuleCenter_LS, CapsuleRadius, CapsuleHeight, out desiredPos_capsuleRelative_LS);
                desiredPos_WS = transform.TransformPoint(desiredPos_capsuleRelative_LS);
                targetOffset_WS = desiredPos_WS - initialPos_WS;
            }

            // Without a parent, the world offset is added directly; with one, it is first
            // converted into the parent's rotation and scale.
            if(targetParent == null)
            {
                transform.localPosition = TargetInitialPosition_LS + targetOffset_WS;
            }
            else
            {
                transform.localPosition = TargetInitialPosition_LS + targetParent.InverseTransformVector(targetOffset_WS);
            }
            // Stored so the next LateUpdate can tell its own write apart from outside moves.
            lastPosition = transform.localPosition;
        }

        private void OnDrawGizmosSelected()
        {
        }
    }
}
