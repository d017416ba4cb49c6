/*
 * Zooms a Cinemachine virtual camera by driving the framing transposer's camera distance. Zoom
 * events change a desired distance multiplicatively and clamp it to the configured range. Each
 * LateUpdate handles a recenter first, then runs the post-process subscribers and moves the real
 * distance toward the desired one. It then sets the field of view from where the distance sits
 * within its range. While zoom input is settling, it can also shift the LookAt target so the world
 * point under the snapped cursor stays under it. The fields _desiredDistance, inputGiven and
 * lastInputWasRecenter carry state between the events and the frame updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using static Camera_InputDelegator;

namespace TelroDex
{
	[DefaultExecutionOrder(0)]
	public class Cinemachine_CameraZoom : ACinemachineCameraInputHandler, IEditorCallbackReceiver
	{
		#region Fields
		[SerializeField, HideInInspector] float minimumDistance = 1000.0f;
		[SerializeField, HideInInspector] float defaultDistance = 6500.0f;
		[SerializeField, HideInInspector] float maximumDistance = 8000.0f;
		[SerializeField] float maxZoomDistancePerSecond = 10000.0f;
		[SerializeField, Tooltip("Camer_InputDelegator outputs zoom-value based on settings + user settings. but when we have a wide variety of distances i.e. big diorama with 8000+ max camera distance from focus point and ConstructionSpot with ~2200 max camera distance from focus point. So we multiply zoom input value with value from this curve based on maximumDistance.")]
		AnimationCurve maximumDistanceZoomSpeedScale = new AnimationCurve(new Keyframe[] { new Keyframe(2000.0f, 0.4f), new Keyframe(8000.0f, 1.0f) });
		[SerializeField, HideInInspector]
		AnimationCurve fovCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 12.0f), new Keyframe(1.0f, 25.0f) });

		[SerializeField] Transform focusPoint;
		[SerializeField] bool EDITOR_autoScaleToMatchMarchingCubeGrid;

		CinemachineVirtualCamera vCam;
		CinemachineFramingTransposer framingTransposer;

		[SerializeField] bool zoomToCursorPosition;

		[Injected] CursorPositionSnapper cursorPositionSnapper;
		[Injected] CursorInputDelegator_Rewired cursorPositionDelegator;

		float _desiredDistance;
		Camera renderCamera;
		Camera zoomHelperCamera;

		bool lastInputWasRecenter;
		bool inputGiven;
		bool forceZoomCursorPosition;

		public event Func<float, float> desiredDistancePostProcess;
		#endregion

		/// <summary>
		/// Keeps minimum at least 1, maximum at least minimum, and default between them; for
		/// example, min 1000 and max 500 turn max into 1000.
		/// </summary>
		void OnValidate()
		{
			minimumDistance = Mathf.Max(1, minimumDistance);
			maximumDistance = Mathf.Max(minimumDistance, maximumDistance);
			defaultDistance = Mathf.Min(Mathf.Max(minimumDistance, defaultDistance), maximumDistance);
		}

		protected override IEnumerable AwakeEx()
		{
			// Services are awaited first; the virtual camera, its transposer and the main camera
			// are resolved only afterwards.
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out cursorPositionDelegator), GetService(out cursorPositionSnapper));
			// Prepare:
			vCam = GetComponentInChildren<CinemachineVirtualCamera>();
			framingTransposer = vCam.GetCinemachineComponent<CinemachineFramingTransposer>();
			renderCamera = Camera.main;
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			// Each enable starts again from the default distance.
			_desiredDistance = defaultDistance;
			cameraInputDelegator.Zoom += CameraInputDelegator_Zoom;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			// Writes the default back into the transposer, so the camera does not keep a stale
			// zoom after disabling.
			framingTransposer.m_CameraDistance = defaultDistance;
			cameraInputDelegator.Zoom -= CameraInputDelegator_Zoom;
		}

		void CameraInputDelegator_Zoom(float delta, bool forceCursorZoom)
		{
			// Only the live virtual camera reacts, so inactive cameras accumulate no zoom.
			if (!CinemachineCore.Instance.IsLive(vCam)) { return;  }
			forceZoomCursorPosition = forceCursorZoom;
			UpdateInputTime();
			lastInputWasRecenter = false;
			// inputGiven keeps the cursor-following step in LateUpdate active until the distance
			// settles.
			inputGiven = true;

			// Computes the tangent of half the fovCurve angle at the current distance; the same is
			// then done at the new distance, and the ratio of the two rescales the result.
			float originalCamViewportSize = Mathf.Tan(0.5f * fovCurve.Evaluate(_desiredDistance) * Mathf.Deg2Rad);
			// Exp makes zoom multiplicative: a delta of 0.1 multiplies the distance by about
			// 1.105, and a delta of -0.1 undoes it.
			float dA = _desiredDistance * Mathf.Exp(delta);
			float afterCamViewportSize = Mathf.Tan(0.5f * fovCurve.Evaluate(dA) * Mathf.Deg2Rad);
			dA *= originalCamViewportSize / afterCamViewportSize;
			SetDesiredDistance(dA);
		}

		void SetDesiredDistance(float value)
		{
			// For example, with a range of 1000 to 8000, a value of 9000 becomes 8000.
			_desiredDistance = Mathf.Clamp(value, minimumDistance, maximumDistance);
		}

		void LateUpdate()
		{
			// A recenter restores the default distance and sets lastInputWasRecenter, which blocks
			// the cursor shift until the next zoom event clears it.
			if (ShouldRecenter)
			{
				// Reset:
				_desiredDistance = defaultDistance;
				forceZoomCursorPosition = false;
				lastInputWasRecenter = true;
				inputGiven = false;
			}
			// Apply:
			if (desiredDistancePostProcess != null)
			{
				// Subscribers run in invocation-list order, and each one receives the previous
				// one's output.
				foreach (Delegate func in desiredDistancePostProcess.GetInvocationList())
				{
					_desiredDistance = (float)func.DynamicInvoke(_desiredDistance);
				}
			}

			// Zoom to cursor position:
			Plane plane = default;
			Vector3 zoomPointWorld = default;
			var cursorPositionSnapped = cursorPositionSnapper.SnappedCursorPosition_SS;
			bool shouldZoomToCursorPosition = forceZoomCursorPosition || zoomToCursorPosition;

			if (inputGiven && shouldZoomToCursorPosition && !lastInputWasRecenter)
			{
				// The plane passes through the LookAt target and faces the render camera; the
				// cursor ray's hit on it is the world point under the cursor before this frame's
				// distance change.
				plane = new Plane(renderCamera.transform.position - vCam.LookAt.position, vCam.LookAt.position);
				var ray = renderCamera.ScreenPointToRay(cursorPositionSnapped);
				plane.Raycast(ray, out var cameraDist);
				zoomPointWorld = ray.origin + ray.direction * cameraDist;
			}

			// With SnapZoom the distance jumps straight to the target. Otherwise it moves at most
			// maxZoomDistancePerSecond times deltaTime, which is about 166.7 units per frame at 60
			// fps.
			if (RecenterMode.HasFlag(RecenterFlags.SnapZoom))
			{
				framingTransposer.m_CameraDistance = _desiredDistance;
			}
			else
			{
				framingTransposer.m_CameraDistance = Mathf.MoveTowards(framingTransposer.m_CameraDistance, _desiredDistance, maxZoomDistancePerSecond * Time.deltaTime);
			}

			// Maps the range onto 0..1 for fovCurve. For example, a distance of 4500 in the range
			// 1000..8000 gives 0.5, and the curve's two flat-tangent keys give 18.5 degrees there.
			float coefDist = Mathf.InverseLerp(minimumDistance, maximumDistance, framingTransposer.m_CameraDistance);
			vCam.m_Lens.FieldOfView = fovCurve.Evaluate(coefDist);

			if (inputGiven && shouldZoomToCursorPosition && !lastInputWasRecenter)
			{

				// A disabled helper camera is added once and reused; its clip planes and lens
				// shift are copied from the virtual camera's lens.
				if (zoomHelperCamera == null)
				{
					zoomHelperCamera = gameObject.AddComponent<Camera>();
					zoomHelperCamera.enabled = false;
					zoomHelperCamera.nearClipPlane = vCam.m_Lens.NearClipPlane;
					zoomHelperCamera.farClipPlane = vCam.m_Lens.FarClipPlane;
					zoomHelperCamera.lensShift = vCam.m_Lens.LensShift;
				}
				zoomHelperCamera.fieldOfView = vCam.m_Lens.FieldOfView;
				// Places the helper at the updated distance from the target along the plane
				// normal, looking at the target, so its ray shows where the cursor lands after the
				// zoom.
				zoomHelperCamera.transform.position = vCam.LookAt.transform.position + plane.normal * framingTransposer.m_CameraDistance;
				zoomHelperCamera.transform.LookAt(vCam.LookAt);
				zoomHelperCamera.ResetAspect();

				var helperRay = zoomHelperCamera.ScreenPointToRay(cursorPositionSnapped);
				plane.Raycast(helperRay, out var helperCamPlaneDist);
				var helperHitPoint = helperRay.origin + helperRay.direction * helperCamPlaneDist;

				// The gap between the hit before and the hit after, rotated by the target's
				// rotation, is added to the target's position.
				var delta = zoomPointWorld - helperHitPoint;
				vCam.LookAt.position += vCam.LookAt.transform.rotation * delta;
			}

			// Check if no zoom needs to be given in this cycle anymore:
			if (Mathf.Abs(framingTransposer.m_CameraDistance - _desiredDistance) < 0.01f)
			{
				// Once within 0.01 of the desired distance, cursor following stops until the next
				// zoom event.
				inputGiven = false;
			}
		}
	}
}
