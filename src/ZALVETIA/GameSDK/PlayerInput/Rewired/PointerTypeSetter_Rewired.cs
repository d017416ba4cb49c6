/*
 * On each Rewired input-source update, decides which pointer type (mouse, touch, controller, or
 * one named by a registered reporter) is active and stores it in PointerTypeManager. The checks
 * run in a fixed priority: keyboard gives mouse, mouse activity gives touch for a pen or mouse
 * when no touches are present, joystick activity gives controller, and otherwise the first
 * reporting reporter wins; any touch then overrides the result. Cheat GUI setters can force
 * controller or touch and flip a flag that suspends automatic detection. Update requests a high
 * frame rate for 0.1 s whenever any input is present. Touch-to-mouse simulation is turned off both
 * in Unity at subsystem registration and in Rewired at awake.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Rewired;
using System.Collections;
using System.Linq;
using UnityEngine;
using static ZALVETIA.GameSDK.PlayerInput.PointerTypeManager;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	[DefaultExecutionOrder(-20)] //This needs to be updated before many other components within the scene, so this needs to be before evaluated before many other components
	public class PointerTypeSetter_Rewired : InitializationBehaviour
	{
		private PointerTypeManager pointerTypeManager;
		private bool manuallySet;

		/// <summary>
		/// In extremely rare cases where the input is touch based, but for some reason it sets itself forcibly to mouse...
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		public static void DisableTouchMouse()
		{
			Input.simulateMouseWithTouches = false;
		}

		[CheatGuiInvokable(true, true)]
		public void SetToController()
		{
			// manuallySet is flipped, not set, so a second call of either setter resumes automatic
			// detection.
			pointerTypeManager.LastPointerType = PointerType.CONTROLLER;
			manuallySet = !manuallySet;
		}

		[CheatGuiInvokable(true, true)]
		public void SetToTouch()
		{
			pointerTypeManager.LastPointerType = PointerType.TOUCH;
			manuallySet = !manuallySet;
		}

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(base.AwakeEx(), GetService(out pointerTypeManager, null, false, true, false));
			ReInput.touch.simulateMouseWithTouches = false;
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			ReInput.InputSourceUpdateEvent += ReInput_InputSourceUpdateEvent;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			ReInput.InputSourceUpdateEvent -= ReInput_InputSourceUpdateEvent;
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool PSTouchDetected
		{
			get
			{
				return false;
			}
		}


		[CheatGuiDisplayable(false, true, true)]
		private bool SimulateMouseWithTouches
		{
			get
			{
				return Input.simulateMouseWithTouches;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		public bool AnyInput
		{
			get
			{
				// Short-circuits, so reporters are only queried when no built-in device shows
				// activity.
				return TouchesPresent || MouseInput || KeyboardInput || ControllerInput || CustomInputReporterInput.Item1;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool TouchesPresent
		{
			get
			{
				return CSTouchInput.GetTouchCount(CSTouchInput.TouchSelector.All) > 0;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool TouchInput
		{
			get
			{
				// PSTouchDetected always returns false, so this equals TouchesPresent.
				return !PSTouchDetected && TouchesPresent;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool MouseInput
		{
			get
			{
				if (Input.mousePresent)
				{
					// With no button held, the mouse counts as active when any axis delta is
					// nonzero, with no threshold, unlike keyboard and joystick.
					if (!ReInput.controllers.Mouse.GetAnyButton())
					{
						return ReInput.controllers.Mouse.Elements.Any(x => (x is Controller.Axis i) && i.valueDelta != 0);
					}
					return true;
				}
				return false;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool UsingPen
		{
			get
			{
				return DeviceInput.IsUsingPen();
			}
		}
		[CheatGuiDisplayable(false, true, true)]
		private bool Del
		{
			get
			{
				return Input.GetKey(KeyCode.Delete);
			}
		}
		
		[CheatGuiDisplayable(false, true, true)]
		private bool Ctl
		{
			get
			{
				return Input.GetKey(KeyCode.LeftControl);
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool StylusSupported
		{
			get
			{
				//https://docs.unity3d.com/ScriptReference/Input-stylusTouchSupported.html
				return Input.stylusTouchSupported;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private int StylusTouchCnt => CSTouchInput.GetTouches(CSTouchInput.TouchSelector.All).Count(x => x.type == TouchType.Stylus);

		[CheatGuiDisplayable(false, true, true)]
		private int DirectTouchCnt => CSTouchInput.GetTouches(CSTouchInput.TouchSelector.All).Count(x => x.type == TouchType.Direct);

		[CheatGuiDisplayable(false, true, true)]
		private int IndirectTouchCnt => CSTouchInput.GetTouches(CSTouchInput.TouchSelector.All).Count(x => x.type == TouchType.Indirect);

		[CheatGuiDisplayable(false, true, true)]
		private bool KeyboardInput
		{
			get
			{
				if (!ReInput.controllers.Keyboard.GetAnyButton())
				{
					// Axis deltas with a magnitude of at most 0.001 are ignored.
					return ReInput.controllers.Keyboard.Elements.Any(x => (x is Controller.Axis i) && Mathf.Abs(i.valueDelta) > 0.001f);
				}
				return true;
			}
		}

		[CheatGuiDisplayable(false, true, true)]
		private bool ControllerInput
		{
			get
			{
				return ReInput.controllers.Joysticks.Any(controller => controller.GetAnyButton() || controller.Elements.Any(x => (x is Controller.Axis i) && Mathf.Abs(i.valueDelta) > 0.001f));
			}
		}
		
		[CheatGuiDisplayable(false, true, true)]
		private (bool, PointerTypeManager.PointerType) CustomInputReporterInput
		{
			get
			{
				// The first reporter in registry order that reports activity wins; with none, the
				// TOUCH value is only a placeholder that the caller ignores.
				foreach (var reporter in Registry<IPointerTypeSetterInputReporter>.Elements)
				{
					if (reporter.HasActiveInputInFrame(out PointerType _pointerType))
					{
						return (true, _pointerType);
					}
				}
				return (false, PointerTypeManager.PointerType.TOUCH);
			}
		}

		private void Update()
		{
			if (AnyInput)
			{
				// The request is repeated every frame that has input, so the high frame rate lasts
				// until 0.1 s after the input stops.
				FrameRateController.RequestHighFPSForSeconds(0.1f);
			}
		}

		private void ReInput_InputSourceUpdateEvent()
		{
			// Events can fire before AwakeEx has fetched pointerTypeManager; they are ignored
			// until then.
			if (!this.IsInitialized())
			{
				return;
			}

			if (manuallySet)
			{
				return;
			}

			// Starts from the current type, so a frame with no detected input leaves it unchanged.
			var lastPointerType = pointerTypeManager.LastPointerType;

			if (KeyboardInput)
			{
				lastPointerType = PointerType.MOUSE;
			}
			else if (MouseInput)//controller input can be detected from mouse, b.c. of Eyetracking and when doing mouse clicks
			{
				// Mouse activity while touches are present and no pen is used keeps the previous
				// type.
				if (UsingPen)
				{
					lastPointerType = PointerType.TOUCH;
				}
				else if (!TouchesPresent)
				{
					lastPointerType = PointerType.MOUSE;
				}
			}
			else if (ControllerInput)
			{
				lastPointerType = PointerType.CONTROLLER;
			}
			else
			{
				var seInput = CustomInputReporterInput;
				if(seInput.Item1)
					lastPointerType = seInput.Item2;
			}

			// Touch overrides every branch above; for example, a key press while a finger is down
			// first gives MOUSE, then TOUCH.
			if (TouchInput)
			{
				lastPointerType = PointerType.TOUCH;
			}
			pointerTypeManager.LastPointerType = lastPointerType;
		}
	}
}
