/*
 * Keeps the screen awake while the user touches it, and restores the original Screen.sleepTimeout
 * after duration seconds pass without a touch. All timing state is static, so every instance
 * shares it. Setting duration to zero or less restores sleep and turns the feature off. The first
 * positive value captures the original timeout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
	[AddComponentMenu("TordeRel/PreventSleeping")]
	public class PreventSleeping : MonoBehaviour
	{
		public static float duration
		{
			get => _duration;
			set
			{
				if (value <= 0)
				{
					if (_duration > 0)
					{
						_EnableOriginalSleepSettings();
						_duration = 0;
					}
				}
				else
				{
					if (_duration < 0) _Initialize();
					_duration = value;
				}
			}
		}
		/// <summary>
		/// -1 means never set, so Awake may apply the inspector value; the setter only moves it to
		/// 0 from a positive value.
		/// </summary>
		private static float _duration = -1;

		private static float _systemTimeLastFrame = 0;
		private static float _timeWithoutInput;
		private static int _originalSleepMode;
		public static bool isSleepModeDisabled { get; private set; }
		private static bool _isInitialized = false;

		public float initialDurationSetInInspector;

		private void Awake()
		{
			// The inspector value applies only if no duration has been set yet.
			if (_duration < 0 && initialDurationSetInInspector > 0)
				duration = initialDurationSetInInspector;
		}

		private static void _Initialize()
		{
			if (_isInitialized is false)
			{
				_isInitialized = true;
				_originalSleepMode = Screen.sleepTimeout;
				_Reset();
			}
			// Restarting the timestamp keeps the first measured interval from covering the time
			// spent disabled.
			_systemTimeLastFrame = Time.realtimeSinceStartup;
		}


		private static void _Reset()
		{
			_timeWithoutInput = 0;
		}

		private void Update()
		{
			if (duration <= 0)
				return;
			// Input and time are checked only on every third frame.
			if (Time.frameCount % 3 != 0)
				return;
			float realtimeSinceStartup = Time.realtimeSinceStartup;
			// Clamping to 0..1 means a stall counts as at most one second; a 5 s pause adds 1.
			float elapsed = Mathf.Clamp(realtimeSinceStartup - _systemTimeLastFrame, 0, 1);
			_systemTimeLastFrame = realtimeSinceStartup;
			if (_IsAnyInput())
			{
				_Reset();
				_DisableSleeping();
			}
			else if (_timeWithoutInput < duration)
			{
				_timeWithoutInput += elapsed;
				if (_timeWithoutInput >= duration)
					_EnableOriginalSleepSettings();
				else
					_DisableSleeping();
				return;
			}
		}
		private static void _EnableOriginalSleepSettings()
		{
			if (isSleepModeDisabled)
			{
				Screen.sleepTimeout = _originalSleepMode;
				isSleepModeDisabled = false;
			}
		}

		private static void _DisableSleeping()
		{
			if (isSleepModeDisabled is false)
			{
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				isSleepModeDisabled = true;
			}
		}

		private bool _IsAnyInput()
		{
			return Input.touchCount > 0;
		}
		private void OnApplicationFocus(bool b)
		{
			// Regaining focus restarts the idle count.
			if (b) _Reset();
		}

		private void OnDestroy()
		{
			// Restores the original timeout if this instance had disabled sleeping.
			_EnableOriginalSleepSettings();
		}
	}
}
