/*
 * Connects the SDK's configurable values to the saved options profile by giving each
 * Config_GameSDK evaluator a delegate that reads one option. The delegates capture this component
 * and look up the value on each call, so a later profile change reaches the SDK without
 * registering again. Only evaluators whose option field is assigned are replaced; the rest keep
 * whatever they already held. The wiring happens once, after the profile service is available.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using UnityEngine;

public class GameSDKOptionsHandler : SingletonInitializationBehaviour<GameSDKOptionsHandler>
{
	/// <summary>
	/// Each config names one stored option. Leaving one unassigned in the inspector keeps that
	/// setting out of the profile.
	/// </summary>
	[SerializeField] private SavedOptionConfig savedOption_MusicVolume;
	[SerializeField] private SavedOptionConfig savedOption_EnvironmentVolume;
	[SerializeField] private SavedOptionConfig savedOption_EffectVolume;
	[SerializeField] private SavedOptionConfig savedOption_VoiceVolume;
	[SerializeField] private SavedOptionConfig savedOption_ControllerCursorSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_ControllerPanSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_ControllerRotateSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_ControllerRotateInvertH;
	[SerializeField] private SavedOptionConfig savedOption_ControllerRotateInvertV;
	[SerializeField] private SavedOptionConfig savedOption_ControllerZoomSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_ControllerVibration;
	[SerializeField] private SavedOptionConfig savedOption_KeyboardPanSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_KeyboardZoomSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_KeyboardRotateSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_KeyboardRotateInvertH;
	[SerializeField] private SavedOptionConfig savedOption_KeyboardRotateInvertV;
	[SerializeField] private SavedOptionConfig savedOption_MouseZoomSensitivity;
	[SerializeField] private SavedOptionConfig savedOption_MobileVibration;
	/// <summary>
	/// Read inside every delegate, so it must stay valid for as long as the SDK may call them.
	/// </summary>
	[Injected] private OptionsProfile optionsProfile;

	protected override IEnumerable AwakeEx()
	{
		// Config_GameSDK is untouched until the profile service arrives, so calls made before then
		// see its earlier evaluators.
		yield return WaitAll(
							base.AwakeEx(),
							GetService(out optionsProfile)
		);

		if (savedOption_ControllerCursorSensitivity != null)
		{
			// The profile lookup happens when the delegate is called, not when it is assigned.
			Config_GameSDK.controllerCursorSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_ControllerCursorSensitivity); };
		}

		if (savedOption_ControllerPanSensitivity != null)
		{
			Config_GameSDK.controllerPanSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_ControllerPanSensitivity); };
		}

		if (savedOption_ControllerRotateSensitivity != null)
		{
			// Rotation sensitivity is one stored float spread to both axes: a saved 1.5 yields
			// (1.5, 1.5).
			Config_GameSDK.controllerRotateSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_ControllerRotateSensitivity) * Vector2.one; };
		}

		if (savedOption_ControllerRotateInvertH != null)
		{
			// Invert flags and vibration switches are stored as bools and read through
			// GetBoolOptionValue.
			Config_GameSDK.controllerRotateInvertHEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_ControllerRotateInvertH); };
		}

		if (savedOption_ControllerRotateInvertV != null)
		{
			Config_GameSDK.controllerRotateInvertVEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_ControllerRotateInvertV); };
		}

		if (savedOption_ControllerZoomSensitivity != null)
		{
			Config_GameSDK.controllerZoomSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_ControllerZoomSensitivity); };
		}

		// Controller vibration and mobile vibration are separate options with separate evaluators.
		if (savedOption_ControllerVibration != null)
		{
			Config_GameSDK.controllerVibrationEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_ControllerVibration); };
		}

		if (savedOption_KeyboardPanSensitivity != null)
		{
			Config_GameSDK.keyboardPanSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_KeyboardPanSensitivity); };
		}

		if (savedOption_KeyboardZoomSensitivity != null)
		{
			Config_GameSDK.keyboardZoomSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_KeyboardZoomSensitivity); };
		}

		if (savedOption_KeyboardRotateSensitivity != null)
		{
			// Keyboard rotation follows the same one-value-for-both-axes rule as the controller.
			Config_GameSDK.keyboardRotateSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_KeyboardRotateSensitivity) * Vector2.one; };
		}

		if (savedOption_KeyboardRotateInvertH != null)
		{
			Config_GameSDK.keyboardRotateInvertHEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_KeyboardRotateInvertH); };
		}

		if (savedOption_KeyboardRotateInvertV != null)
		{
			Config_GameSDK.keyboardRotateInvertVEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_KeyboardRotateInvertV); };
		}

		// The mouse has only a zoom sensitivity here; no pan or rotate option is wired for it.
		if (savedOption_MouseZoomSensitivity != null)
		{
			Config_GameSDK.mouseZoomSensitivityEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_MouseZoomSensitivity); };
		}

		if (savedOption_MobileVibration != null)
		{
			Config_GameSDK.mobileVibrationEval = delegate { return optionsProfile.GetBoolOptionValue(savedOption_MobileVibration); };
		}

		// Volumes are plain floats passed through unchanged.
		if (savedOption_MusicVolume != null)
		{
			Config_GameSDK.musicVolumeEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_MusicVolume); };
		}

		if (savedOption_EnvironmentVolume != null)
		{
			Config_GameSDK.environmentVolumeEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_EnvironmentVolume); };
		}

		if (savedOption_EffectVolume != null)
		{
			// The effect volume option feeds sFXVolumeEval.
			Config_GameSDK.sFXVolumeEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_EffectVolume); };
		}

		if (savedOption_VoiceVolume != null)
		{
			Config_GameSDK.voiceVolumeEval = delegate { return optionsProfile.GetFloatOptionValue(savedOption_VoiceVolume); };
		}
	}
}
