/*
 * Turns rotate input from the camera input delegator into POV axis input for a Cinemachine virtual
 * camera, and eases or snaps the view back to the angles it had at wake-up. AwakeEx captures the
 * POV component and its starting horizontal and vertical values. Enabling subscribes to the
 * delegator; disabling unsubscribes and restores those values. Input is only applied while the
 * camera is live, and gradual recentering in LateUpdate waits until rotation input stops.
 */
using System.Collections;
using UnityEngine;
using Cinemachine;
using static Camera_InputDelegator;

namespace TelroDex
{
	public class Cinemachine_CameraRotator : ACinemachineCameraInputHandler
	{
		[SerializeField]
		private float maxAxisAnglePerSecond = 360.0f;

		private CinemachineVirtualCamera vCam;
		private bool rotationAxisActive;

		private CinemachinePOV pov;
		private float initialHVal;
		private float initialVVal;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(base.AwakeEx());

			vCam = GetComponent<CinemachineVirtualCamera>();
			pov = vCam.GetCinemachineComponent<CinemachinePOV>();

			initialHVal = pov.m_HorizontalAxis.Value;
			initialVVal = pov.m_VerticalAxis.Value;
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			cameraInputDelegator.Rotate += CameraInputDelegator_AxisUpdate;
			cameraInputDelegator.RotateAxisActiveChange += CameraInputDelegator_AxisActiveChange;
			rotationAxisActive = false;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			pov.m_HorizontalAxis.Value = initialHVal;
			pov.m_VerticalAxis.Value = initialVVal;

			cameraInputDelegator.Rotate -= CameraInputDelegator_AxisUpdate;
			cameraInputDelegator.RotateAxisActiveChange -= CameraInputDelegator_AxisActiveChange;
			// Clears rotationAxisActive and zeroes any leftover input, so the POV does not keep
			// turning while the component is disabled.
			CameraInputDelegator_AxisActiveChange(false);
		}

		private void CameraInputDelegator_AxisActiveChange(bool active)
		{
			rotationAxisActive = active;
			if (!rotationAxisActive)
			{
				pov.m_HorizontalAxis.m_InputAxisValue = 0;
				pov.m_VerticalAxis.m_InputAxisValue = 0;
			}
		}

		private void CameraInputDelegator_AxisUpdate(Vector2 axisValue)
		{
			if (!CinemachineCore.Instance.IsLive(vCam))
			{
				return;
			}

			UpdateInputTime();

			// Dividing by the screen width keeps the rate the same across resolutions. For
			// example, 192 on a 1920-pixel-wide screen becomes 0.1.
			axisValue /= (float)Screen.width;

			pov.m_HorizontalAxis.m_InputAxisValue = axisValue.x;
			pov.m_VerticalAxis.m_InputAxisValue = axisValue.y;
		}

		private void LateUpdate()
		{
			if(ShouldRecenter)
			{
				if(RecenterMode.HasFlag(RecenterFlags.SnapRotation))
				{
					pov.m_HorizontalAxis.Value = initialHVal;
					pov.m_VerticalAxis.Value = initialVVal;
					return;
				}

				// Gradual recentering is held off while the user is rotating or the camera is not
				// live. The snap above happens regardless of both.
				if (!CinemachineCore.Instance.IsLive(vCam) || rotationAxisActive)
				{
					return;
				}

				// MoveTowardsAngle takes the shorter way around and moves at most
				// maxAxisAnglePerSecond * deltaTime degrees. At 360 and 60 fps, that is 6 degrees
				// per frame.
				pov.m_HorizontalAxis.Value = Mathf.MoveTowardsAngle(pov.m_HorizontalAxis.Value, initialHVal, maxAxisAnglePerSecond * Time.deltaTime);
				pov.m_VerticalAxis.Value = Mathf.MoveTowardsAngle(pov.m_VerticalAxis.Value, initialVVal, maxAxisAnglePerSecond * Time.deltaTime);
			}
		}
	}
}
