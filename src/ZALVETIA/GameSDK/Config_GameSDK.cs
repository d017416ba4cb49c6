/*
 * Serves input, audio, UI-scale and vibration settings through static properties, each of which
 * calls its matching static Func delegate when one is assigned and otherwise returns a fixed
 * default of 1, (1, 1), true or false. The delegates are static and belong to no instance, so any
 * code can assign them before or after the singleton exists, and every caller sees the change on
 * its next read. Nothing is cached: each property read invokes the delegate again. Only
 * AppProfileVersion depends on the singleton instance, reading its serialized field. The two
 * invert multipliers combine a pair of bool properties into a ±1 vector.
 */
using System;
using ZALVETIA.Essentials;
using DataProfile.ProtoBufModel;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
	/// <summary>
	/// Holds default settings that a profile can override by assigning the static Eval delegates.
	/// When a delegate is null, the constant default is returned.
	/// </summary>
	public class Config_GameSDK : SingletonInitializationBehaviour<Config_GameSDK>
	{
		/// <summary>
		/// Shared static serializer, created once per domain and not per instance.
		/// </summary>
		public static DataProfileSerializer DataProfileSerializer = new DataProfileSerializer();

		/// <summary>
		/// Read only through AppProfileVersion, and only once the singleton instance exists; before
		/// that the getter ignores this field.
		/// </summary>
		[SerializeField]
		[Tooltip("Changing this value will make ALL Profiles invalid and create new ones! Use with care.")]
		private string appProfileVersion = "1.0";

		/// <summary>
		/// Holds the same text as the literal the AppProfileVersion getter returns when no instance
		/// exists.
		/// </summary>
		private const string _defaultAppProfileVersion = "1.0";

		private const float _defaultUIScale = 1f;

		private const float _defaultControllerCursorSensitivity = 1f;

		private const float _defaultControllerPanSensitivity = 1f;

		private const float _defaultControllerRotateSensitivityX = 1f;

		private const float _defaultControllerRotateSensitivityY = 1f;

		private const bool _defaultControllerRotateInvertH = false;

		private const bool _defaultControllerRotateInvertV = false;

		private const float _defaultControllerZoomSensitivity = 1f;

		private const bool _defaultControllerVibration = true;

		private const float _defaultKeyboardPanSensitivity = 1f;

		private const float _defaultKeyboardZoomSensitivity = 1f;

		private const float _defaultKeyboardRotateSensitivityX = 1f;

		private const float _defaultKeyboardRotateSensitivityY = 1f;

		private const bool _defaultKeyboardRotateInvertH = false;

		private const bool _defaultKeyboardRotateInvertV = false;

		private const float _defaultMouseZoomSensitivity = 1f;

		private const bool _defaultMobileVibration = true;

		private const float _defaultMusicVolume = 1f;

		private const float _defaultEnvironmentVolume = 1f;

		private const float _defaultSFXVolume = 1f;

		private const float _defaultVoiceVolume = 1f;

		public static string AppProfileVersion
		{
			get
			{
				if (!DoesSingletonInstanceExist(throwException: false))
				{
					// Before the singleton exists, the default version is returned without logging
					// an error.
					return "1.0";
				}
				// Once the singleton exists, the value set on the component wins, so the version
				// can change partway through startup if it was read earlier.
				return instance.appProfileVersion;
			}
		}

		/// <summary>
		/// Assigning a delegate replaces the default for every caller; setting it back to null
		/// restores the default.
		/// </summary>
		public static Func<float> controllerUIScaleEval = null;

		/// <summary>
		/// Every read calls the delegate anew, so a delegate that reads live profile data gives the
		/// current value with no refresh step; the fallback is 1.
		/// </summary>
		public static float ControllerUIScale
		{
			get
			{
				// Only a null delegate selects the default; a delegate that returns 0 is passed
				// through as 0.
				if (controllerUIScaleEval != null)
				{
					return controllerUIScaleEval();
				}
				return 1f;
			}
		}

		public static Func<float> controllerCursorSensitivityEval = null;

		public static float ControllerCursorSensitivity
		{
			get
			{
				if (controllerCursorSensitivityEval != null)
				{
					return controllerCursorSensitivityEval();
				}
				return 1f;
			}
		}

		public static Func<float> controllerPanSensitivityEval = null;

		public static float ControllerPanSensitivity
		{
			get
			{
				if (controllerPanSensitivityEval != null)
				{
					return controllerPanSensitivityEval();
				}
				return 1f;
			}
		}

		/// <summary>
		/// The delegate supplies both axes at once, so there is no fallback for a single axis: a
		/// delegate returning (2, 0.5) replaces the whole (1, 1) default.
		/// </summary>
		public static Func<Vector2> controllerRotateSensitivityEval = null;

		public static Vector2 ControllerRotateSensitivity
		{
			get
			{
				if (controllerRotateSensitivityEval != null)
				{
					return controllerRotateSensitivityEval();
				}
				return new Vector2(1f, 1f);
			}
		}

		public static Func<bool> controllerRotateInvertHEval = null;

		/// <summary>
		/// Gives -1 on an inverted axis and 1 otherwise. For example, inverting only H yields (-1,
		/// 1), which is multiplied into the raw rotate input.
		/// </summary>
		public static Vector2 ControllerRotateInvertInputMultiplier => new Vector2((float)((!ControllerRotateInvertH) ? 1 : (-1)), (float)((!ControllerRotateInvertV) ? 1 : (-1)));

		/// <summary>
		/// Each read of ControllerRotateInvertInputMultiplier calls this getter and the V getter,
		/// so both delegates run once per read.
		/// </summary>
		public static bool ControllerRotateInvertH
		{
			get
			{
				if (controllerRotateInvertHEval != null)
				{
					return controllerRotateInvertHEval();
				}
				return false;
			}
		}

		public static Func<bool> controllerRotateInvertVEval = null;

		public static bool ControllerRotateInvertV
		{
			get
			{
				if (controllerRotateInvertVEval != null)
				{
					return controllerRotateInvertVEval();
				}
				return false;
			}
		}

		public static Func<float> controllerZoomSensitivityEval = null;

		public static float ControllerZoomSensitivity
		{
			get
			{
				if (controllerZoomSensitivityEval != null)
				{
					return controllerZoomSensitivityEval();
				}
				return 1f;
			}
		}

		public static Func<bool> controllerVibrationEval = null;

		/// <summary>
		/// The default is true, unlike the invert flags, which default to false.
		/// </summary>
		public static bool ControllerVibration
		{
			get
			{
				if (controllerVibrationEval != null)
				{
					return controllerVibrationEval();
				}
				return true;
			}
		}

		public static Func<float> keyboardUIScaleEval = null;

		/// <summary>
		/// Separate from ControllerUIScale and TouchUIScale; each input mode has its own delegate,
		/// and all three fall back to 1.
		/// </summary>
		public static float KeyboardUIScale
		{
			get
			{
				if (keyboardUIScaleEval != null)
				{
					return keyboardUIScaleEval();
				}
				return 1f;
			}
		}

		public static Func<float> keyboardPanSensitivityEval = null;

		public static float KeyboardPanSensitivity
		{
			get
			{
				if (keyboardPanSensitivityEval != null)
				{
					return keyboardPanSensitivityEval();
				}
				return 1f;
			}
		}

		public static Func<float> keyboardZoomSensitivityEval = null;

		public static float KeyboardZoomSensitivity
		{
			get
			{
				if (keyboardZoomSensitivityEval != null)
				{
					return keyboardZoomSensitivityEval();
				}
				return 1f;
			}
		}

		public static Func<Vector2> keyboardRotateSensitivityEval = null;

		/// <summary>
		/// Works like ControllerRotateSensitivity, but has its own delegate, so keyboard and
		/// controller rotation can be tuned independently.
		/// </summary>
		public static Vector2 KeyboardRotateSensitivity
		{
			get
			{
				if (keyboardRotateSensitivityEval != null)
				{
					return keyboardRotateSensitivityEval();
				}
				return new Vector2(1f, 1f);
			}
		}

		public static Func<bool> keyboardRotateInvertHEval = null;

		/// <summary>
		/// Same as the controller multiplier, driven by the keyboard invert settings.
		/// </summary>
		public static Vector2 KeyboardRotateInvertInputMultiplier => new Vector2((float)((!KeyboardRotateInvertH) ? 1 : (-1)), (float)((!KeyboardRotateInvertV) ? 1 : (-1)));

		/// <summary>
		/// Feeds KeyboardRotateInvertInputMultiplier; returning true here turns the multiplier's x
		/// component to -1.
		/// </summary>
		public static bool KeyboardRotateInvertH
		{
			get
			{
				if (keyboardRotateInvertHEval != null)
				{
					return keyboardRotateInvertHEval();
				}
				return false;
			}
		}

		public static Func<bool> keyboardRotateInvertVEval = null;

		public static bool KeyboardRotateInvertV
		{
			get
			{
				if (keyboardRotateInvertVEval != null)
				{
					return keyboardRotateInvertVEval();
				}
				return false;
			}
		}

		public static Func<float> mouseZoomSensitivityEval = null;

		/// <summary>
		/// Mouse zoom has its own delegate, apart from KeyboardZoomSensitivity, so scroll and key
		/// zoom can differ.
		/// </summary>
		public static float MouseZoomSensitivity
		{
			get
			{
				if (mouseZoomSensitivityEval != null)
				{
					return mouseZoomSensitivityEval();
				}
				return 1f;
			}
		}

		public static Func<float> touchUIScaleEval = null;

		public static float TouchUIScale
		{
			get
			{
				if (touchUIScaleEval != null)
				{
					return touchUIScaleEval();
				}
				return 1f;
			}
		}

		/// <summary>
		/// The default is on; a profile can disable it through mobileVibrationEval.
		/// </summary>
		public static Func<bool> mobileVibrationEval = null;

		public static bool MobileVibration
		{
			get
			{
				if (mobileVibrationEval != null)
				{
					return mobileVibrationEval();
				}
				return true;
			}
		}

		/// <summary>
		/// Defaults to full volume, 1; the delegate does not clamp the range.
		/// </summary>
		public static Func<float> musicVolumeEval = null;

		/// <summary>
		/// Whatever the delegate returns is passed on as is, so a value outside 0 to 1 reaches the
		/// caller unchanged.
		/// </summary>
		public static float MusicVolume
		{
			get
			{
				if (musicVolumeEval != null)
				{
					return musicVolumeEval();
				}
				return 1f;
			}
		}

		public static Func<float> environmentVolumeEval = null;

		/// <summary>
		/// Like the other volumes, it falls back to 1 only while environmentVolumeEval is null.
		/// </summary>
		public static float EnvironmentVolume
		{
			get
			{
				if (environmentVolumeEval != null)
				{
					return environmentVolumeEval();
				}
				return 1f;
			}
		}

		public static Func<float> sFXVolumeEval = null;

		/// <summary>
		/// Reads sFXVolumeEval each time and falls back to 1 when it is null.
		/// </summary>
		public static float SFXVolume
		{
			get
			{
				if (sFXVolumeEval != null)
				{
					return sFXVolumeEval();
				}
				return 1f;
			}
		}

		public static Func<float> voiceVolumeEval = null;

		/// <summary>
		/// Like the other volume properties, it returns 1 until voiceVolumeEval is assigned.
		/// </summary>
		public static float VoiceVolume
		{
			get
			{
				if (voiceVolumeEval != null)
				{
					return voiceVolumeEval();
				}
				return 1f;
			}
		}
	}
}
