/*
 * Decides when a Cinemachine-driven camera should recenter. While enabled it listens to the
 * delegator's Recenter event and stores a pending request with its mode. Subclasses call
 * UpdateInputTime whenever the player moves the camera, which clears that request and restarts the
 * idle timer that ShouldRecenter checks.
 */
using ZALVETIA.Essentials;
using Cinemachine;
using UnityEngine;
using System;
using UnityEngine.Serialization;

public abstract class ACinemachineCameraInputHandler : InitializationBehaviour
{
	[Injected] protected Camera_InputDelegator cameraInputDelegator;

	[Header("Recenter")]
	[SerializeField, FormerlySerializedAs("handleRecenterAction")] bool handleManualRecenterAction = true;
	[SerializeField] bool handleStateTransitionRecenterAction = true;

	[SerializeField] bool autoRecenter = true;
	[SerializeField] float autoRecenterDelay = 1f;
	
	private float lastInputTime = 0;
	public Camera_InputDelegator.RecenterFlags RecenterMode => recenterMode;

	Camera_InputDelegator.RecenterFlags recenterMode = 0;
	private bool shouldRecenter = false;
	/// <summary>
	/// True while an accepted request is pending, or once input has been idle for longer than
	/// autoRecenterDelay; e.g. last input at 5.0 s with a 1 s delay gives true after 6.0 s.
	/// </summary>
	protected bool ShouldRecenter {
		get {
			return shouldRecenter ||
			       autoRecenter && Time.time > lastInputTime + autoRecenterDelay;
		}
	}

	public static event Action OnInputUpdate;

	protected override System.Collections.IEnumerable AwakeEx()
	{
		yield return InitializationBehaviour.WaitAll(
			base.AwakeEx(),
			GetService(out cameraInputDelegator)
		);
	}

	protected override void OnEnableEx()
	{
		base.OnEnableEx();
		cameraInputDelegator.Recenter += CameraInputDelegator_Recenter;
	}

	protected override void OnDisableEx()
	{
		base.OnDisableEx();
		cameraInputDelegator.Recenter -= CameraInputDelegator_Recenter;
	}

	protected void UpdateInputTime()
	{
		OnInputUpdate?.Invoke();

		lastInputTime = Time.time;
		shouldRecenter = false;
	}

	/// <summary>
	/// Manual and state-transition requests are each dropped when their own handle flag is off.
	/// </summary>
	private void CameraInputDelegator_Recenter(bool userAction, Camera_InputDelegator.RecenterFlags recenterMode)
	{
		if (userAction && handleManualRecenterAction == false)
			return;

		if (userAction == false && handleStateTransitionRecenterAction == false)
			return;

		shouldRecenter = true;

		this.recenterMode = recenterMode;
	}

}
