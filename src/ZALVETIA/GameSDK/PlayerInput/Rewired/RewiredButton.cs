/*
 * RewiredSelectable that drives a UI Button. Controller presses invoke the button's onClick,
 * either on press or, with performOnRelease, on release if the press has not expired. Clicks on
 * the button itself are forwarded to InvokePerformed through a listener that exists only while the
 * component is enabled.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.UI;

namespace  ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredButton : RewiredSelectable
	{
		[SerializeField]
		bool performOnRelease;
		[SerializeField]
		[Tooltip("0: does not expire\n" +
		         "0.25f: default for short press")]
		float expiresIn;
		
		public Button Button
		{
			get
			{
				return Selectable as Button;
			}
		}
		
		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			Button.onClick.AddListener(InvokePerformed);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			Button.onClick.RemoveListener(InvokePerformed);
		}

		int pressedFrameCount;
		float pressedTime;
        
		protected override void _Pressed(bool autoPerformed)
		{
			// Press frame and time are kept for the expiry check in _Released.
			pressedFrameCount = Time.frameCount;
			pressedTime = Time.realtimeSinceStartup;
			
			// With performOnRelease a manual press waits for the release, but an auto-performed
			// press clicks at once.
			if (performOnRelease &&
			    !autoPerformed)
			{
				return;
			}

			Button.onClick?.Invoke();
		}
            
		protected override void _Released(bool autoPerformed)
		{
			if (!performOnRelease ||
			    autoPerformed)
			{
				return;
			}
			
			// A release is dropped only when more than one frame has passed and expiresIn has
			// elapsed. Example: expiresIn 0.25, pressed at 10.0 s and released at 10.3 s several
			// frames later, gives no click; a release on the next frame still clicks.
			if (expiresIn > 0 &&
			    pressedFrameCount + 1 < Time.frameCount &&
			    pressedTime + expiresIn <= Time.realtimeSinceStartup)
			{
				return;
			}

			Button.onClick?.Invoke();
		}

	}
}
