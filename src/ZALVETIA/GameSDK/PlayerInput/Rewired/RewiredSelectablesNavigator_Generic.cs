/*
 * Moves the UI selection between registered selectables from Rewired player input and forwards
 * Submit presses to the selected one. Rewired delegates added in Activate add direction vectors
 * into navigationInput during Update. Once per frame, the first LateUpdate of any instance runs
 * UpdateNow on every registered generic navigator, highest eventSystemSelectPriority first.
 * UpdateNow checks the current selection, keeps it in step with the Unity EventSystem,
 * auto-selects when nothing is bound, and otherwise calls TryNavigate. TryNavigate first follows
 * Unity's explicit navigation links and then falls back to a cone search in screen space. The
 * selection itself lives in an injected binding, while the frame counter and the winning priority
 * are static and shared by all instances.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.Math;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;
	public class RewiredSelectablesNavigator_Generic : InputFocusStackChecker, IRewiredSelectablesNavigator
	{
		#region navigation



		/// <summary>
		/// Checked first in TryNavigate; a registered, performable target found through Unity
		/// navigation wins before any screen-space search runs.
		/// </summary>
		[SerializeField]
		[Tooltip("When true it will try to find a RewiredSelectable via Unity EventSystem-Navigation (first)")]
		private bool eventSystemNavigation = true;
		[SerializeField]
		[Header("ScreenSpace Navigation")]
		[Tooltip("When true it will try to find a RewiredSelectable via ScreenSpace-Lookup (second)")]
		private bool screenSpaceNavigation = true;
		/// <summary>
		/// TryNavigate accepts a candidate when its dot product with the input exceeds 1 minus this
		/// cone. With 0.25 near and 0.05 far, the threshold is 0.75 up to 20% of screen width away
		/// and rises to 0.95 at 50% and beyond.
		/// </summary>
		[SerializeField]
		[Range(0.005f, 0.3f)]
		[Tooltip("Higher value: Find objects in a wider cone, Normally you want a wider cone nearer on search-start-position")]
		private float screenSpaceNavigationNearDotCone = 0.25f;
		[SerializeField]
		[Range(0.005f, 0.3f)]
		[Tooltip("Higher value: Find objects in a wider cone, Normally you want a wider cone nearer on search-start-position")]
		private float screenSpaceNavigationFarDotCone = 0.05f;
		[SerializeField]
		[Tooltip("When screenSpaceNavigation is set and this is not null the ray to search for new selectable in given direction is always cast from this point. (Radial-Menu)")]
		private RectTransform screenSpaceNavigationSpecificSearchRootPivot = null;
		/// <summary>
		/// When the navigation ray crosses the candidate's rect edges, the edge point replaces the
		/// rect's centre for both distance and alignment.
		/// </summary>
		[SerializeField]
		[Tooltip(
			"If on the navigation-ray will be cast against the RectTransform of the underlying UnityEngine.UI.Selectable to find a new selectable even if its position (center-position) is too far off for dot-product select algorithm.")]
		private bool refineSelectablePositionByRaycastingRectTransform = true;
		/// <summary>
		/// When false, a successful move sets navigated, which blocks further moves until a frame
		/// arrives with no input. When true, the current selectable also stays in the candidate
		/// list.
		/// </summary>
		[Header("")]
		[SerializeField]
		[Tooltip("When true: Update navigation each frame when input is given - even when not released inbetween (probably only makes sense when screenSpaceNavigationSpecificSearchRootPivot is set)")]
		private bool continousInputEvaluation = false;
		[SerializeField]
		[Tooltip("When no selectable is selected this will search for a new selectable an select it")]
		private bool autoSearchSelectable = true;
		[SerializeField]
		[Tooltip("Only when autoSearchSelectable is on")]
		private bool autoSearchSelectableWhenKeyboard = true;
		/// <summary>
		/// Only the instance whose value equals the shared highest priority pushes its selection
		/// into the EventSystem. The shared value starts at 0 and only rises through Max, so -1
		/// never matches it.
		/// </summary>
		[SerializeField]
		[Tooltip("When more Navigators are active at a given time - the one with highest priority will ensure that the selected RewiredSelectable keeps selected in Unity-EventSystem.\n -1 to disable force-selection")]
		private int eventSystemSelectPriority = -1;
		/// <summary>
		/// Raised by UpdateNow through Max and reset to 0 in DeActivate when the deactivating
		/// instance held it.
		/// </summary>
		private static int currentHighestEventSystemSelectionPriority = 0;
		/// <summary>
		/// Lets only the first LateUpdate per frame drive all navigators, so each one updates once
		/// per frame.
		/// </summary>
		private static int lastLateUpdateFrameCount = -1;
		/// <summary>
		/// Register keeps at most one entry per selectable.
		/// </summary>
		private readonly List<ScreenPosSelectable> registeredSelectables = new List<ScreenPosSelectable>();

		[SerializeField]
		private string submitAction = "Submit";
		[SerializeField]
		private string digitalUpAction = "Up";
		[SerializeField]
		private string digitalDownAction = "Down";
		[SerializeField]
		private string digitalLeftAction = "Left";
		[SerializeField]
		private string digitalRightAction = "Right";
		[SerializeField]
		private string analogHorizontalAction = "Horizontal";
		[SerializeField]
		[Range(0, 1)]
		[Tooltip("Analog X values lower than this will be ignored")]
		private float analogHorizontalDeadzone = 0.2f;
		/// <summary>
		/// 0 drops horizontal axis input and 180 accepts any value past the deadzone. Any other
		/// value keeps the input only when the stick's 2D direction lies within half this angle of
		/// the x axis.
		/// </summary>
		[SerializeField]
		[Range(0, 180)]
		[Tooltip("Can be set to 0 to dont allow analog horizontal movement.\nThe allowed cone within an analog input is counted as horizontal input. i.e diagonal input")]
		private int analogHorizontalCone = 90;
		[SerializeField]
		private string analogVerticalAction = "Vertical";
		[SerializeField]
		[Range(0, 1)]
		[Tooltip("Analog Y values lower than this will be ignored")]
		private float analogVerticalDeadzone = 0.2f;
		[SerializeField]
		[Range(0, 180)]
		[Tooltip("Can be set to 0 to dont allow analog vertical movement.\nThe allowed cone within an analog input is counted as vertical input. i.e diagonal input")]
		private int analogVerticalCone = 90;
		/// <summary>
		/// Applied in UpdateNow to the summed navigation vector, just before it is normalized.
		/// </summary>
		[SerializeField]
		[Range(0, 1)]
		[Tooltip("Navigation-vector magnitude values lower than this will be ignored. \"analogHorizontalDeadzone\" and \"analogVerticalDeadzone\" are applied first")]
		private float radialNavigationDeadzone = 0.2f;

		private Player player;
		/// <summary>
		/// Sum of all direction inputs received since the last UpdateNow; cleared in that method's
		/// finally block.
		/// </summary>
		private Vector2 navigationInput;
		private bool navigationInputFromKeyboard;
		/// <summary>
		/// Latch that stops repeated moves while input stays held; cleared in UpdateNow on a frame
		/// with no input.
		/// </summary>
		private bool navigated;
		/// <summary>
		/// Set by the digital handlers only; gives TryNavigate up to four screen-space passes
		/// instead of one.
		/// </summary>
		private bool digitalNavigationInput;
		/// <summary>
		/// Set when input arrives while Active; UpdateNow only navigates when it is set.
		/// </summary>
		private bool unhandeledInput;

		[SerializeField]
		private string selectedRewiredSelectableBindingName = "SelectedRewiredSelectable";
		[Injected]
		protected RewiredSelectableRootBinding selectedRewiredSelectableBinding;
		[SerializeField]
		[Tooltip("When Camera == null the script will search for a camera with this tag or use Camera.main if not set")]
		private string lookupCameraTag = "GUICamera";
		/// <summary>
		/// The selectable that received Pressed on Submit; it gets Release on submit release, on
		/// DeActivate, or when the bound selection moves to another selectable.
		/// </summary>
		private RewiredSelectable submitDownSelectable;

		[SerializeField]
		private Camera _camera;

		/// <summary>
		/// Falls back from the tagged object to Camera.main to the first of Camera.allCameras, and
		/// caches the result in _camera so the lookup only repeats while it is null.
		/// </summary>
		public Camera Camera
		{
			get
			{
				if (_camera == null && !string.IsNullOrEmpty(lookupCameraTag))
				{
					var camObject = GameObject.FindGameObjectWithTag(lookupCameraTag);
					if (camObject != null)
					{
						_camera = camObject.GetComponent<Camera>();
					}
				}
				if (_camera == null)
				{
					_camera = Camera.main;
				}
				if (_camera == null)
				{
					_camera = Camera.allCameras[0];
				}
				return _camera;
			}
		}

		public RewiredSelectable SelectedSelectable => selectedRewiredSelectableBinding.Data;


		/// <summary>
		/// Waits for base initialization and for the binding service named by
		/// selectedRewiredSelectableBindingName, then takes Rewired player 0, which Activate and
		/// DeActivate use.
		/// </summary>
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
				GetService<RewiredSelectableRootBinding>(out selectedRewiredSelectableBinding, selectedRewiredSelectableBindingName));
			player = ReInput.players.GetPlayer(0);
		}

		/// <summary>
		/// Keeps the far cone no wider than the near one, so the cone can only narrow with
		/// distance; for example, near 0.1 and far 0.2 turns far into 0.1.
		/// </summary>
		private void OnValidate()
		{
			screenSpaceNavigationFarDotCone = Mathf.Min(screenSpaceNavigationNearDotCone, screenSpaceNavigationFarDotCone);
		}

		/// <summary>
		/// If the bound selection moved away from the selectable held down by Submit, release it so
		/// a Pressed never goes without a matching Release.
		/// </summary>
		protected override void OnServiceChanged()
		{
			base.OnServiceChanged();
			if (SelectedSelectable != submitDownSelectable)
			{
				ReleaseSelectable();
			}
		}

		/// <summary>
		/// Calling this again for the same selectable does nothing. Subscribing to Performed makes
		/// a selectable become the bound selection whenever it raises that event.
		/// </summary>
		public void Register(RewiredSelectable selectable)
		{
			var index = registeredSelectables.IndexOf(x => x.selectable == selectable);
			if (index != -1)
			{
				return;
			}
			var pos = new ScreenPosSelectable(selectable, this);
			registeredSelectables.Add(pos);
			selectable.Performed += Selectable_Performed;
		}

		public void Unregister(RewiredSelectable selectable)
		{
			var index = registeredSelectables.IndexOf(x => x.selectable == selectable);
			if (index == -1)
			{
				return;
			}
			// Clears the EventSystem selection if it still points at the object being removed.
			if (EventSystem.current != null && selectable.Selectable != null && EventSystem.current.currentSelectedGameObject ==
				selectable.Selectable.gameObject)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
			registeredSelectables[index].selectable.Performed -= Selectable_Performed;
			registeredSelectables.RemoveAt(index);
		}

		private void Selectable_Performed(RewiredSelectable obj)
		{
			selectedRewiredSelectableBinding.SetImmediate(obj);
		}

		/// <summary>
		/// Adds the instance to the registry that LateUpdate walks. Each delegate is added only
		/// when its action name is not blank; DeActivate removes them under the same conditions so
		/// every removal matches an addition.
		/// </summary>
		protected override void Activate()
		{
			Registry<IRewiredSelectablesNavigator>.AddDistinct(this);
			if (!string.IsNullOrWhiteSpace(submitAction))
			{
				player.AddInputEventDelegate(Submit, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, submitAction);
			}
			if (!string.IsNullOrWhiteSpace(submitAction))
			{
				player.AddInputEventDelegate(SubmitReleased, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, submitAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalUpAction))
			{
				player.AddInputEventDelegate(Navigation_Up, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalUpAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalDownAction))
			{
				player.AddInputEventDelegate(Navigation_Down, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalDownAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalLeftAction))
			{
				player.AddInputEventDelegate(Navigation_Left, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalLeftAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalRightAction))
			{
				player.AddInputEventDelegate(Navigation_Right, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalRightAction);
			}
			if (!string.IsNullOrWhiteSpace(analogHorizontalAction))
			{
				player.AddInputEventDelegate(Navigation_Analog_X, UpdateLoopType.Update, InputActionEventType.AxisActive, analogHorizontalAction);
			}
			if (!string.IsNullOrWhiteSpace(analogVerticalAction))
			{
				player.AddInputEventDelegate(Navigation_Analog_Y, UpdateLoopType.Update, InputActionEventType.AxisActive, analogVerticalAction);
			}
		}

		/// <summary>
		/// Besides undoing Activate, this resets the shared priority to 0 if this instance held it
		/// and releases any selectable still held down.
		/// </summary>
		protected override void DeActivate()
		{
			Registry<IRewiredSelectablesNavigator>.Remove(this);
			if (currentHighestEventSystemSelectionPriority == eventSystemSelectPriority)
			{
				currentHighestEventSystemSelectionPriority = 0;
			}
			if (!string.IsNullOrWhiteSpace(submitAction))
			{
				player.RemoveInputEventDelegate(Submit, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, submitAction);
			}
			if (!string.IsNullOrWhiteSpace(submitAction))
			{
				player.RemoveInputEventDelegate(SubmitReleased, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, submitAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalUpAction))
			{
				player.RemoveInputEventDelegate(Navigation_Up, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalUpAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalDownAction))
			{
				player.RemoveInputEventDelegate(Navigation_Down, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalDownAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalLeftAction))
			{
				player.RemoveInputEventDelegate(Navigation_Left, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalLeftAction);
			}
			if (!string.IsNullOrWhiteSpace(digitalRightAction))
			{
				player.RemoveInputEventDelegate(Navigation_Right, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, digitalRightAction);
			}
			if (!string.IsNullOrWhiteSpace(analogHorizontalAction))
			{
				player.RemoveInputEventDelegate(Navigation_Analog_X, UpdateLoopType.Update, InputActionEventType.AxisActive,
					analogHorizontalAction);
			}
			if (!string.IsNullOrWhiteSpace(analogVerticalAction))
			{
				player.RemoveInputEventDelegate(Navigation_Analog_Y, UpdateLoopType.Update, InputActionEventType.AxisActive,
					analogVerticalAction);
			}
			ReleaseSelectable();
		}

		private void Submit(InputActionEventData obj)
		{
			UpdateKeyboardFlag(obj);
			// Presses only when a selection is bound and performable; otherwise the press is
			// ignored and nothing is held.
			if (selectedRewiredSelectableBinding.IsBound && SelectedSelectable.Performable)
			{
				submitDownSelectable = SelectedSelectable;
				submitDownSelectable.Pressed();
			}
		}

		private void SubmitReleased(InputActionEventData obj)
		{
			ReleaseSelectable();
		}

		private void ReleaseSelectable()
		{
			if (submitDownSelectable != null)
			{
				submitDownSelectable.Release();
				submitDownSelectable = null;
			}
		}

		/// <summary>
		/// Sets navigationInputFromKeyboard when any current input source is a keyboard. UpdateNow
		/// reads the flag to allow auto-search even when the last pointer type is not controller,
		/// then clears it every frame. Does nothing when autoSearchSelectableWhenKeyboard is off.
		/// </summary>
		private void UpdateKeyboardFlag(InputActionEventData obj)
		{
			if (!autoSearchSelectableWhenKeyboard || navigationInputFromKeyboard)
			{
				return;
			}
			var inputSources = obj.GetCurrentInputSources();
			for (var i = 0; i < inputSources.Count; i++)
			{
				if (inputSources[i].controllerType == ControllerType.Keyboard)
				{
					navigationInputFromKeyboard = true;
					return;
				}
			}
		}

		/// <summary>
		/// The analog handlers do not touch the keyboard flag or digitalNavigationInput, so analog
		/// input gets a single screen-space pass.
		/// </summary>
		private void Navigation_Analog_Y(InputActionEventData obj)
		{
			if (Mathf.Abs(obj.GetAxis()) < analogVerticalDeadzone)
			{
				return;
			}
			switch (analogVerticalCone)
			{
				case 0:
					return;
				case 180:
					NavigationInput(new Vector2(0, obj.GetAxis()));
					return;
				default:
					var analogInput = new Vector2(0, obj.GetAxis());
					var totalAnalogInput = player.GetAxis2D(analogHorizontalAction, analogVerticalAction);
					var maxAngle = analogVerticalCone / 2f;

					if (Vector2.Angle(analogInput, totalAnalogInput) <= maxAngle)
					{
						NavigationInput(analogInput);
					}
					return;
			}
		}

		private void Navigation_Analog_X(InputActionEventData obj)
		{
			var value = obj.GetAxis();
			if (Mathf.Abs(value) < analogHorizontalDeadzone)
			{
				return;
			}
			switch (analogHorizontalCone)
			{
				case 0:
					return;
				case 180:
					NavigationInput(new Vector2(value, 0));
					return;
				// Example with cone 90, so the limit is 45 degrees: stick (0.6, 0.5) gives (0.6,
				// 0) at about 39.8 degrees and is accepted, while the vertical handler's (0, 0.5)
				// is at about 50.2 degrees and is rejected.
				default:
					var analogInput = new Vector2(value, 0);
					var totalAnalogInput = player.GetAxis2D(analogHorizontalAction, analogVerticalAction);
					var maxAngle = analogHorizontalCone / 2f;

					if (Vector2.Angle(analogInput, totalAnalogInput) <= maxAngle)
					{
						NavigationInput(analogInput);
					}
					return;
			}
		}

		/// <summary>
		/// The digital handlers add unit vectors, so Up and Right in the same frame sum to (1, 1),
		/// which UpdateNow normalizes to about (0.707, 0.707).
		/// </summary>
		private void Navigation_Up(InputActionEventData obj)
		{
			UpdateKeyboardFlag(obj);
			digitalNavigationInput = true;
			NavigationInput(new Vector2(0, 1));
		}

		private void Navigation_Down(InputActionEventData obj)
		{
			UpdateKeyboardFlag(obj);
			digitalNavigationInput = true;
			NavigationInput(new Vector2(0, -1));
		}

		private void Navigation_Left(InputActionEventData obj)
		{
			UpdateKeyboardFlag(obj);
			digitalNavigationInput = true;
			NavigationInput(new Vector2(-1, 0));
		}

		private void Navigation_Right(InputActionEventData obj)
		{
			UpdateKeyboardFlag(obj);
			digitalNavigationInput = true;
			NavigationInput(new Vector2(1, 0));
		}

		/// <summary>
		/// Input that arrives while inactive is dropped and clears anything already gathered.
		/// </summary>
		private void NavigationInput(Vector2 direction)
		{
			if (Active)
			{
				unhandeledInput = true;
				navigationInput += direction;
				return;
			}
			unhandeledInput = false;
			navigationInput = Vector2.zero;
		}

		/// <summary>
		/// Ordered by descending priority so the highest instance raises the shared priority before
		/// the lower ones compare their own value against it.
		/// </summary>
		private void LateUpdate()
		{
			if (Time.frameCount <= lastLateUpdateFrameCount)
			{
				return;
			}
			lastLateUpdateFrameCount = Time.frameCount;
			Registry<IRewiredSelectablesNavigator>.Elements
				.Where(x => x is RewiredSelectablesNavigator_Generic)
				.Select(x => x as RewiredSelectablesNavigator_Generic)
				.OrderByDescending(x => x.eventSystemSelectPriority)
				.ForEach(x => x.UpdateNow());
		}

		/// <summary>
		/// The finally block clears the frame's input on every path, including early returns, so
		/// input never carries over to the next frame.
		/// </summary>
		private void UpdateNow()
		{
			try
			{
				if (!Active
					|| registeredSelectables.Count == 0)
				{
					return;
				}
				// A bound selection that is no longer performable is dropped before anything else
				// uses it.
				if (selectedRewiredSelectableBinding.IsBound && !SelectedSelectable.Performable)
				{
					selectedRewiredSelectableBinding.SetImmediate(null);
				}
				var pointerType = PointerTypeManager.instance.LastPointerType;
				// Pointer types other than controller and mouse stop here, keeping the binding as
				// it is.
				if (pointerType != PointerTypeManager.PointerType.CONTROLLER && pointerType != PointerTypeManager.PointerType.MOUSE)
				{
					return;
				}
				currentHighestEventSystemSelectionPriority = Mathf.Max(currentHighestEventSystemSelectionPriority, eventSystemSelectPriority);
				var eventsystem = EventSystem.current;
				if (eventsystem == null)
				{
					return;
				}
				var eventSystemSelectedGo = eventsystem.currentSelectedGameObject;
				// Only the top-priority instance syncs. With a controller it re-selects the bound
				// object in the EventSystem when it is still registered and performable, and
				// otherwise unbinds it. With a mouse the two selections are left to differ.
				if (selectedRewiredSelectableBinding.IsBound && currentHighestEventSystemSelectionPriority == eventSystemSelectPriority)
				{
					if (eventSystemSelectedGo != SelectedSelectable.Selectable.gameObject)
					{
						if (pointerType == PointerTypeManager.PointerType.CONTROLLER)
						{
							var selected = SelectedSelectable;
							if (registeredSelectables.Exists(x => x.selectable == selected)
								&& selected.Performable)
							{
								selected.Selectable.Select();
							}
							else
							{
								selectedRewiredSelectableBinding.SetImmediate(null); //Set view to null that no selection outline is selected
							}
						}
					}
					else
					{
						RewiredSelectableRootBinding.UpdateEventSystemSelectionThisFrame();
					}
				}
				// With nothing bound, adopt the EventSystem's selection if it is registered; a
				// failed FirstOrDefault yields the default struct, whose selectable is null.
				// Setting navigated afterwards keeps the same input from moving the new selection
				// right away.
				if (!selectedRewiredSelectableBinding.IsBound)
				{
					RewiredSelectable autoSelected = null;
					if (eventSystemSelectedGo != null)
					{
						autoSelected = registeredSelectables.FirstOrDefault(x => x.selectable.gameObject == eventSystemSelectedGo).selectable;
					}
					if (autoSelected != null && autoSelected.Performable)
					{
						selectedRewiredSelectableBinding.SetImmediate(autoSelected);
					}
					else if (autoSearchSelectable)
					{
						if (pointerType == PointerTypeManager.PointerType.CONTROLLER
							|| navigationInputFromKeyboard)
						{
							FindFirstSelectable();
						}
					}
					if (!continousInputEvaluation)
					{
						navigated = true;
					}
					return;
				}
				// A frame with no input clears the latch, which is how releasing the button or
				// stick unblocks the next move.
				if (!selectedRewiredSelectableBinding.IsBound || navigationInput == Vector2.zero)
				{
					navigated = false;
					return;
				}
				if (unhandeledInput)
				{
					// Example with radial deadzone 0.3 and horizontal deadzone 0.2: x = 0.25
					// passes the axis check, but its magnitude of 0.25 is below 0.3, so it is
					// ignored.
					if (radialNavigationDeadzone <= 0 || navigationInput.magnitude >= radialNavigationDeadzone)
					{
						navigationInput = navigationInput.normalized;
						if (!navigated)
						{
							var tryNavigate = TryNavigate(navigationInput);
							navigated = !continousInputEvaluation && tryNavigate; //Dont block when no matching next selectable is found
						}
					}
				}
			}
			finally
			{
				navigationInput = Vector2.zero;
				digitalNavigationInput = false;
				unhandeledInput = false;
				navigationInputFromKeyboard = false;
			}
		}

		/// <summary>
		/// Forcing a canvas update first makes ScreenPos match the current layout. Candidates with
		/// negative AutoSelectPriority are excluded; the rest are ranked by priority, then top-most
		/// (largest screen y), then left-most. With no candidate, the default struct binds null.
		/// </summary>
		private void FindFirstSelectable()
		{
			if (registeredSelectables.Count == 0)
			{
				return;
			}
			using (TordeRelProfiling.Profile("ForceUpdateCanvases"))
			{
				Canvas.ForceUpdateCanvases();
			}
			var selectable = registeredSelectables.Where(x => x.selectable.Performable && x.selectable.AutoSelectPriority >= 0)
				.OrderByDescending(x => x.selectable.AutoSelectPriority)
				.ThenByDescending(x => x.ScreenPos.y)
				.ThenBy(x => x.ScreenPos.x)
				.FirstOrDefault();
			selectedRewiredSelectableBinding.Set(selectable.selectable);
		}

		/// <summary>
		/// The dominant axis picks the direction, and ties go vertical: (0.707, 0.707) becomes Up
		/// because |x| is not greater than |y|.
		/// </summary>
		private bool TryNavigate(Vector2 navigationInput)
		{
			if (eventSystemNavigation)
			{
				var directionFocus = Direction.Left;
				if (Mathf.Abs(navigationInput.x) > Mathf.Abs(navigationInput.y))
				{
					directionFocus = Mathf.Sign(navigationInput.x) < 0 ? Direction.Left : Direction.Right;
				}
				else
				{
					directionFocus = Mathf.Sign(navigationInput.y) < 0 ? Direction.Down : Direction.Up;
				}
				var nextSelectable = TryNavigateEventSystem(directionFocus);
				if (nextSelectable != null)
				{
					selectedRewiredSelectableBinding.SetImmediate(nextSelectable);
					return true;
				}
			}
			if (screenSpaceNavigation)
			{
				var bestCandidate = default(ScreenPosSelectable);
				var bestScore = 0f;
				var bestAlignment = 0f;
				// With a pivot set, every search starts from the pivot's centre instead of from
				// the current selectable. Without a pivot, the search gives up when the current
				// selectable is not registered here.
				if (screenSpaceNavigationSpecificSearchRootPivot == null
					&& !registeredSelectables.Exists(x => x.selectable == SelectedSelectable))
				{
					return false;
				}
				var referencePosition = screenSpaceNavigationSpecificSearchRootPivot == null
					? registeredSelectables.First(x => x.selectable == SelectedSelectable).ScreenPos
					: screenSpaceNavigationSpecificSearchRootPivot.ToScreenSpaceRect().center;
				// Digital input gets up to four passes, each lowering the threshold by 0.05; with
				// a threshold of 0.75 the passes use 0.75, 0.70, 0.65 and 0.60.
				var iterations = digitalNavigationInput ? 4 : 1;
				var ray2d = new Ray2D(referencePosition, navigationInput);
				for (var retry = 0; retry < iterations; retry++)
				{
					for (var i = 0; i < registeredSelectables.Count; i++)
					{
						var posSel = registeredSelectables[i];
						var selectable = posSel.selectable;
						if (!continousInputEvaluation && posSel.selectable == SelectedSelectable)
						{
							continue;
						}
						if (!selectable.Performable)
						{
							continue;
						}
						var screenPos = posSel.ScreenPos;
						if (refineSelectablePositionByRaycastingRectTransform)
						{
							Vector2 hit;
							var rt = selectable.Selectable.GetComponent<RectTransform>();
							if (ClosestIntersection(rt, posSel.navigator.Camera, ray2d, out hit))
							{
								screenPos = hit;
							}
						}
						// Straight-line distance as a fraction of screen width. Example: 400 px on
						// a 1920 px screen gives 0.208, InverseLerp gives about 0.027, and with
						// cones 0.25/0.05 coneValue is about 0.755.
						var distX = Vector2.Distance(screenPos, referencePosition) / UnityEngine.Screen.width;
						var alignment = Vector2.Dot(navigationInput, (screenPos - referencePosition).normalized);
						var coneValue = Mathf.Lerp(1 - screenSpaceNavigationNearDotCone, 1 - screenSpaceNavigationFarDotCone,
							Mathf.InverseLerp(0.2f, 0.5f, distX));
						if (alignment > coneValue - retry * 0.05f)
						{
							// Lower scores win. Continuing the example, 0.208 × (1 − 0.755/3)
							// gives about 0.156.
							var score = distX * (1 - coneValue / 3); //Score are values near 0 (can be negative in math sense)
							var scoreDiff = score - bestScore;
							// A score lower by more than 0.01 replaces the best. Scores within
							// 0.01 count as a tie, and the better-aligned candidate wins it.
							if (bestCandidate.selectable == null || scoreDiff < -0.01f)
							{
								bestAlignment = alignment;
								bestCandidate = posSel;
								bestScore = score;
							}
							else if (scoreDiff < 0.01f && alignment - bestAlignment > 0.001f)
							{
								bestAlignment = alignment;
								bestCandidate = posSel;
								bestScore = score;
							}
						}
					}
					// Stops at the first pass that finds anything, so wider thresholds are only
					// tried when narrower ones find nothing.
					if (bestCandidate.selectable != null)
					{
						break;
					}
				}
				if (bestCandidate.selectable == null)
				{
					return false;
				}
				selectedRewiredSelectableBinding.SetImmediate(bestCandidate.selectable);
				return true;
			}
			return false;
		}

		[CanBeNull]
		private RewiredSelectable TryNavigateEventSystem(Direction direction)
		{
			// Follows Unity's navigation links one step at a time, passing over targets that are
			// unregistered or not performable, until it reaches a usable one or a link is null.
			var currentSelectable = SelectedSelectable.Selectable;
			while (true)
			{
				switch (direction)
				{
					case Direction.Left:
						currentSelectable = currentSelectable.FindSelectableOnLeft();
						break;

					case Direction.Up:
						currentSelectable = currentSelectable.FindSelectableOnUp();
						break;

					case Direction.Right:
						currentSelectable = currentSelectable.FindSelectableOnRight();
						break;

					case Direction.Down:
						currentSelectable = currentSelectable.FindSelectableOnDown();
						break;
				}
				if (currentSelectable == null)
				{
					return null;
				}
				var possibleNext = registeredSelectables.FirstOrDefault(x => x.selectable.Selectable == currentSelectable).selectable;
				if (possibleNext != null && possibleNext.Performable)
				{
					return possibleNext;
				}
			}
		}

		/// <summary>
		/// Writes the rect's corners into the shared corners buffer and converts them to screen
		/// points unless the canvas is Screen Space Overlay. The ray becomes a segment 1,000,000 px
		/// long. For each edge it crosses, the point on that edge closest to the ray origin is
		/// used, and the nearest such point wins.
		/// </summary>
		private bool ClosestIntersection(RectTransform rectTransform, Camera camera, Ray2D ray,
			out Vector2 closestIntersectionPoint)
		{
			rectTransform.GetWorldCorners(corners);
			if (rectTransform.GetComponentInParent<Canvas>().renderMode != RenderMode.ScreenSpaceOverlay)
			{
				for (var i = 0; i < 4; i++)
				{
					corners[i] = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
				}
			}
			var sourceLocation = ray.origin;
			var targetLocation = ray.origin + ray.direction * 1000000;
			var colliding = false;
			var colDist = 0f;
			closestIntersectionPoint = default(Vector2);
			for (var i = 0; i < 4; i++)
			{
				var cornerA = corners[i];
				var cornerB = corners[(i + 1) % 4];
				if (Vector2Helper.FasterLineSegmentIntersection(sourceLocation, targetLocation, cornerA, cornerB))
				{
					if (colliding)
					{
						var closerPoint = Vector2Helper.ClosestPointOnLineSegment(cornerA, cornerB, ray.origin);
						var distance = Vector2.Distance(closerPoint, ray.origin);
						if (distance < colDist)
						{
							closestIntersectionPoint = closerPoint;
							colDist = distance;
						}
					}
					else
					{
						closestIntersectionPoint = Vector2Helper.ClosestPointOnLineSegment(cornerA, cornerB, ray.origin);
						colDist = Vector2.Distance(closestIntersectionPoint, ray.origin);
						colliding = true;
					}
				}
			}
			return colliding;
		}
		#endregion

		#region Selectable State

		private enum Direction
		{
			Left = 0,
			Up = 1,
			Right = 2,
			Down = 3
		}

		/// <summary>
		/// ScreenPos is recomputed through the navigator's camera on every access, so it follows
		/// layout changes. A default instance has a null selectable, which callers read as "none".
		/// </summary>
		private struct ScreenPosSelectable
		{
			public RewiredSelectable selectable;
			public RewiredSelectablesNavigator_Generic navigator;

			public Vector2 ScreenPos => selectable.GetPosition_SS(navigator.Camera);

			public ScreenPosSelectable(RewiredSelectable selectable, RewiredSelectablesNavigator_Generic navigator)
			{
				this.selectable = selectable;
				this.navigator = navigator;
			}
		}

		#endregion

		/// <summary>
		/// Buffer reused by every ClosestIntersection call, so no new array is allocated per
		/// candidate.
		/// </summary>
		private Vector3[] corners = new Vector3[4];
		private bool showSelectables;

		#region Cheat GUI

		/// <summary>
		/// The button toggles showSelectables. While it is on, each registered selectable's object
		/// name is drawn on its own row, indented 20 px, and the cursor is returned past those
		/// rows.
		/// </summary>
		[CheatGuiCustomContent]
		private Cursor OnCheatGUI(Cursor cursor, bool isRenderingPass)
		{
			var rect = cursor.Allocate(CheatGui.lineHeight);
			if (GUI.Button(rect, "Show/Hide registered Selectables"))
			{
				showSelectables = !showSelectables;
			}
			if (showSelectables)
			{
				for (var i = 0; i < registeredSelectables.Count; i++)
				{
					rect = cursor.Allocate(CheatGui.lineHeight);
					rect.x += 20;
					rect.width -= 20;
					var screenPosSelectable = registeredSelectables[i];
					GUI.Label(rect, $"{screenPosSelectable.selectable.gameObject.name}");
				}
			}
			return cursor;
		}



		#endregion
	}
}
