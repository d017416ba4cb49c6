/*
 * Finds which physical control is bound to a Rewired action for player 0 and returns the display
 * metadata for it from the configured ControllerMetaTable assets. It also supplies controls
 * prefabs, joystick rulesets and vibration profiles. GetActionMeta first refreshes the shared
 * lastActiveController array for the requested pointer type. It then hands off to a joystick,
 * keyboard/mouse or custom resolver, which turns the action's bindings into a selector string and
 * looks it up in TableLookup. Lookups built from the serialized lists are cached in static fields
 * on first use, and the static scratch collections are reused by every call. Initialize wires
 * pointer-type and last-active-joystick changes to the ControllerMetaChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK.PlayerInput.Rewired.Vibration;
using Rewired;
using Rewired.Data;
using Rewired.Data.Mapping;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;
	public class RewiredControllerMetaHandler : SingletonSystem<RewiredControllerMetaHandler>, IPlatformDependentObjectReferences
	{
		/// <summary>
		/// GetJoystickMeta casts a gamepad template element id to this enum and uses the member
		/// name as the element name. Each member's position therefore has to match the id it names:
		/// id 0 gives "Left_Stick_X" and id 19 gives "D_Pad_Up".
		/// </summary>
		public enum ControllerElementIdentifiers {
			Left_Stick_X,
			Left_Stick_Y,
			Right_Stick_X,
			Right_Stick_Y,
			Action_Bottom_Row_1,
			Action_Bottom_Row_2,
			Action_Bottom_Row_3,
			Action_Top_Row_1,
			Action_Top_Row_2,
			Action_Top_Row_3,
			Left_Shoulder_1,
			Left_Shoulder_2,
			Right_Shoulder_1,
			Right_Shoulder_2,
			Center_1,
			Center_2,
			Center_3,
			Left_Stick_Press,
			Right_Stick_Press,
			D_Pad_Up,
			D_Pad_Right,
			D_Pad_Down,
			D_Pad_Left,
		}

		/// <summary>
		/// EnabledOnly searches only enabled controller maps. AllowDisabled searches every map,
		/// with enabled maps sorted first. The choice also picks which error message is logged when
		/// nothing is found.
		/// </summary>
		public enum ControllerMapSelector
		{
			EnabledOnly = 1,
			AllowDisabled = 2,
		}

		/// <summary>
		/// A serialized platform-dependent reference tagged with the pointer type it serves.
		/// TableLookup groups these entries by that tag.
		/// </summary>
		[Serializable]
		public class RewiredInputActionControllerMetaHanderMetaTable : APlatformDependentReference
		{
			[SerializeField]
			private PointerTypeManager.PointerType pointerType;

			public PointerTypeManager.PointerType PointerType => pointerType;

			/// <summary>
			/// An entry whose reference is not a ControllerMetaTable counts as unnamed, so
			/// TableLookup sorts it behind named ones.
			/// </summary>
			internal bool IsNamedController => (base.ObjectReference as ControllerMetaTable)?.IsNamedController ?? false;

			/// <summary>
			/// An invalid entry rejects every controller. A valid entry whose reference is not a
			/// ControllerMetaTable accepts any controller, because the null result falls back to
			/// true. Joystick callers pass "hardwareTypeGuid;name", and keyboard/mouse callers pass
			/// a bare controller name.
			/// </summary>
			internal bool IsValidForController(string controllerMeta)
			{
				if (!Valid)
				{
					return false;
				}

				return (base.ObjectReference as ControllerMetaTable)?.IsValidForController(controllerMeta) ?? true;
			}
		}

		/// <summary>
		/// Compared with the string form of a joystick's hardware type GUID in
		/// GetJoystickVibrationProfile. On a match, the name-keyed fallback profile is tried before
		/// the GUID lookup.
		/// </summary>
		public const string DefaultControllerHardwareTypeGUID = "04c23ab3-2b99-4404-a5c4-f0df7e62938f";

		/// <summary>
		/// Built on first access from instance.hardwareVibrationProfiles, one keyed by hardware
		/// GUID and one by controller name.
		/// </summary>
		private static ILookup<Guid, VibrationImpulseHardwareProfile> _hardwareVibrationProfilesLookup = null;
		private static ILookup<string, VibrationImpulseHardwareProfile> _hardwareVibrationProfilesLookupFallback = null;

		[SerializeField]
		List<RewiredInputActionControllerMetaHanderMetaTable> metaTables;

		[SerializeField]
		GenericDictionary<HardwareJoystickMap, VibrationImpulseHardwareProfile> hardwareVibrationProfiles;
		[SerializeField]
		VibrationImpulseHardwareProfile touchDeviceVibrationProfile;

		[SerializeField]
		VibrationImpulseHardwareProfile xrDeviceVibrationProfile;

		/// <summary>
		/// Valid ControllerMetaTable entries grouped by pointer type and ordered from most to least
		/// specific. Built lazily in TableLookup and reset in DeInitialize.
		/// </summary>
		static ILookup<PointerTypeManager.PointerType, RewiredInputActionControllerMetaHanderMetaTable> _tableLookup;

		/// <summary>
		/// Filled by UpdateLastActiveController. Slot 0 holds the keyboard, joystick or custom
		/// controller, depending on pointer type. Slot 1 is written only in MOUSE mode and holds
		/// the mouse.
		/// </summary>
		private static readonly Controller[] lastActiveController = new Controller[2];
		/// <summary>
		/// Scratch list that IGamepadTemplate.GetElementTargets refills for each binding examined
		/// in GetJoystickMeta.
		/// </summary>
		private static IList<ControllerTemplateElementTarget> TempTargetList = new List<ControllerTemplateElementTarget>(2);

		/// <summary>
		/// Maps each action token (a name, or a name with "+" or "-") to the element name bound to
		/// it. GetActionMeta clears it before every query, and the resolvers add to it across all
		/// maps they scan.
		/// </summary>
		private static Dictionary<string, string> ElementMappingHelper = new Dictionary<string, string>();

		[Injected]
		PointerTypeManager pointerTypeManager;

		/// <summary>
		/// ToLookup allows several profiles per GUID. Callers take the first, and an unknown GUID
		/// yields an empty sequence rather than an exception.
		/// </summary>
		private static ILookup<Guid, VibrationImpulseHardwareProfile> HardwareVibrationProfilesLookup
		{
			get
			{
				if (_hardwareVibrationProfilesLookup == null)
				{
					_hardwareVibrationProfilesLookup = instance.hardwareVibrationProfiles.ToLookup(x => x.Key.Guid, x => x.Value);
				}
				return _hardwareVibrationProfilesLookup;
			}
		}

		/// <summary>
		/// Each profile is registered under both its ControllerName and its EditorControllerName
		/// when these are not blank. When two profiles share a name, the first one in the
		/// dictionary keeps it and the later one is skipped, so Add never throws.
		/// </summary>
		private static ILookup<string, VibrationImpulseHardwareProfile> HardwareVibrationProfilesLookupFallback
		{
			get
			{
				if (_hardwareVibrationProfilesLookupFallback == null)
				{
					Dictionary<string, VibrationImpulseHardwareProfile> temp = new Dictionary<string, VibrationImpulseHardwareProfile>();
					foreach (var item in instance.hardwareVibrationProfiles)
					{
						if (!string.IsNullOrWhiteSpace(item.Key.ControllerName))
						{
							if (!temp.ContainsKey(item.Key.ControllerName))
							{
								temp.Add(item.Key.ControllerName, item.Value);
							}
						}
						if (!string.IsNullOrWhiteSpace(item.Key.EditorControllerName))
						{
							if (!temp.ContainsKey(item.Key.EditorControllerName))
							{
								temp.Add(item.Key.EditorControllerName, item.Value);
							}
						}
					}
					_hardwareVibrationProfilesLookupFallback = temp.ToLookup(x => x.Key, x => x.Value);
				}
				return _hardwareVibrationProfilesLookupFallback;
			}
		}

		/// <summary>
		/// The getter returns a new list, so edits to that list do not touch metaTables until it is
		/// assigned back. The setter's Cast throws InvalidCastException if any element is not a
		/// RewiredInputActionControllerMetaHanderMetaTable.
		/// </summary>
		public List<IPlatformDependentReference> EDITORONLY_PlatformDependentObjects
		{
			get => metaTables.Cast<IPlatformDependentReference>().ToList();
			set => metaTables = value.Cast<RewiredInputActionControllerMetaHanderMetaTable>().ToList();
		}

		/// <summary>
		/// Because false sorts before true, the order is: named-controller tables first, then
		/// tables with at least one non-blank define constraint, then platform-specific before
		/// PlatformFlags.All, and finally original list order. Callers use FirstOrDefault to get
		/// the most specific table and LastOrDefault to get the most generic. For example, an
		/// unnamed table with a define constraint comes ahead of an unnamed table without one,
		/// whatever their platform flags.
		/// </summary>
		static ILookup<PointerTypeManager.PointerType, RewiredInputActionControllerMetaHanderMetaTable> TableLookup
		{
			get
			{
				if (_tableLookup == null)
				{
					_tableLookup = instance.metaTables.Where(x => x.Valid && x.ObjectReference is ControllerMetaTable)
						.OrderByDescending(x => x.IsNamedController)
						.ThenBy(x => x.DefineConstraints.Count(y => !string.IsNullOrWhiteSpace(y)) == 0)
						.ThenBy(x => x.PlatformFlags == PlatformHelper.PlatformFlags.All)
						.ThenBy(x => instance.metaTables.IndexOf(x))
						.ToLookup(x => x.PointerType);
				}
				return _tableLookup;
			}
		}

		/// <summary>
		/// Raised through InvokeControllerMetaChanged when the pointer type or the last active
		/// joystick changes.
		/// </summary>
		public static event Action ControllerMetaChanged = null;

		/// <summary>
		/// Initialization waits for both the base AwakeEx and the PointerTypeManager service, so
		/// pointerTypeManager is set before Initialize subscribes to it.
		/// </summary>
		protected override IEnumerable AwakeEx()
		{
			yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out pointerTypeManager));
		}

		/// <summary>
		/// Unsubscribing first keeps repeated Initialize calls from adding the same handlers twice.
		/// </summary>
		protected override void Initialize(bool userAction)
		{
			UnRegisterChangedCallbacks();
			RegisterChangedCallbacks();

			base.Initialize(userAction);
		}

		/// <summary>
		/// Clearing the caches makes the next access rebuild them from the current serialized data.
		/// </summary>
		public override void DeInitialize()
		{
			base.DeInitialize();

			_hardwareVibrationProfilesLookup = null;
			_tableLookup = null;

			UnRegisterChangedCallbacks();
		}

		/// <summary>
		/// Only joystick changes are watched through Rewired. Keyboard and mouse activity reaches
		/// the event only through OnInputTypeChanged.
		/// </summary>
		void RegisterChangedCallbacks()
		{
			pointerTypeManager.OnInputTypeChanged += InvokeControllerMetaChanged;

			ReInput.players.GetPlayer(0).controllers.AddLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
		}

		void UnRegisterChangedCallbacks()
		{
			pointerTypeManager.OnInputTypeChanged -= InvokeControllerMetaChanged;

			// When Rewired is not ready, the players collection is not touched, so tearing down
			// after Rewired has shut down does not call into it.
			if (ReInput.isReady)
			{
				ReInput.players.GetPlayer(0).controllers.RemoveLastActiveControllerChangedDelegate(LastActiveControllerChanged, ControllerType.Joystick);
			}
		}

		/// <summary>
		/// The player and controller arguments are ignored, and any joystick change simply raises
		/// the event.
		/// </summary>
		void LastActiveControllerChanged(Player player, Controller controller)
		{
			InvokeControllerMetaChanged();
		}

		public static void InvokeControllerMetaChanged()
		{
			ControllerMetaChanged?.Invoke();
		}

		/// <summary>
		/// Update <see cref="lastActiveController"/> based on current <paramref name="pointerType"/>.
		/// </summary>
		/// <param name="player"></param>
		/// <param name="pointerType"></param>
		static void UpdateLastActiveController(Player player, PointerTypeManager.PointerType pointerType)
		{
			// Each branch falls back from the last active controller to a default one, so a slot
			// stays null only when the player has no controller of that type. Pointer types other
			// than MOUSE and CONTROLLER resolve to custom controllers.
			switch (pointerType)
			{
				case PointerTypeManager.PointerType.MOUSE:
					// Can't use the Rewired built in GetLastActiveController because the middle
					// and right mouse buttons are set to ignored by default.
					lastActiveController[0] = player.controllers.GetLastActiveController(ControllerType.Keyboard);
					lastActiveController[1] = player.controllers.GetLastActiveController(ControllerType.Mouse);
					if (lastActiveController[0] == null)
					{
						lastActiveController[0] = player.controllers.Keyboard;
					}
					if (lastActiveController[1] == null)
					{
						lastActiveController[1] = player.controllers.Mouse;
					}
					break;
				// When no joystick has been used yet, the player's first assigned joystick stands
				// in.
				case PointerTypeManager.PointerType.CONTROLLER:
					lastActiveController[0] = player.controllers.GetLastActiveController(ControllerType.Joystick);
					if (lastActiveController[0] == null)
					{
						lastActiveController[0] = player.controllers.Joysticks.FirstOrDefault();
					}
					break;
				default:
					lastActiveController[0] = player.controllers.GetLastActiveController(ControllerType.Custom);
					if (lastActiveController[0] == null)
					{
						lastActiveController[0] = player.controllers.CustomControllers.FirstOrDefault();
					}
					break;
			}
		}

		/// <summary>
		/// Uses the pointer type that pointerTypeManager last reported.
		/// </summary>
		public static ControllerMetaTable.ControllerMetaElementContainer GetActionMeta(string action, string controllerMap = null, ControllerMapSelector mapSelector = ControllerMapSelector.EnabledOnly)
		{
			return GetActionMeta(instance.pointerTypeManager.LastPointerType, action, controllerMap, mapSelector);
		}

		/// <summary>
		/// The action is a ";"-separated list of tokens. A token may end in "+" or "-" to pick the
		/// positive or negative axis contribution. Tokens that start with "#" are not counted as
		/// bindings to find and pass into the selector unchanged. Returns the default container
		/// when no controller of the needed type exists.
		/// </summary>
		public static ControllerMetaTable.ControllerMetaElementContainer GetActionMeta(PointerTypeManager.PointerType pointerType, string action, string controllerMap = null, ControllerMapSelector mapSelector = ControllerMapSelector.EnabledOnly)
		{
			ElementMappingHelper.Clear();

			var player = ReInput.players.GetPlayer(0);
			UpdateLastActiveController(player, pointerType);

			switch (pointerType)
			{
				case PointerTypeManager.PointerType.MOUSE:
					if (lastActiveController[0] == null && lastActiveController[1] == null)
					{
						return default;
					}
					return GetKeyboardMeta(player, action, controllerMap, mapSelector);

				case PointerTypeManager.PointerType.CONTROLLER:
					if (lastActiveController[0] == null)
					{
						return default;
					}
					return GetJoystickMeta(player, action, controllerMap, mapSelector);

				default:
					if (lastActiveController[0] == null)
					{
						return default;
					}
					return GetCustomMeta(player, action, controllerMap, mapSelector, pointerType);
			}
		}

		static ControllerMetaTable.ControllerMetaElementContainer GetJoystickMeta(Player player, string action, string controllerMap, ControllerMapSelector mapSelector)
		{
			// Without any table for this pointer type, no selector could match, so the maps are
			// not searched.
			if (!TableLookup.Contains(PointerTypeManager.PointerType.CONTROLLER))
			{
				return default;
			}

			// For example, "Move+;Move-;#sep" gives three tokens, and actionCount is 2 because
			// "#sep" is skipped.
			var actionSplit = action.Split(';');
			var actionCount = actionSplit.Count(x => !x.StartsWithFast("#"));

			IEnumerable<ControllerMap> mapsLookup;
			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				mapsLookup = player.controllers.maps.GetMaps(ControllerType.Joystick, lastActiveController[0].id).Where(x => x.enabled);
			}
			else
			{
				mapsLookup = player.controllers.maps.GetMaps(ControllerType.Joystick, lastActiveController[0].id);
			}

			// Keeps only maps whose category name equals controllerMap exactly.
			if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				mapsLookup = mapsLookup.Where(x => ReInput.mapping.GetMapCategory(x.categoryId).name == controllerMap);
			}
			// OrderByDescending is stable, so enabled maps come first and keep their relative
			// order. Under EnabledOnly this ordering changes nothing.
			mapsLookup = mapsLookup.OrderByDescending(x => x.enabled);

			// Element names come from the gamepad template, so a joystick without one cannot be
			// resolved.
			var activeController = lastActiveController[0].GetTemplate<IGamepadTemplate>();
			if (activeController == null)
			{
				return default;
			}

			foreach (var controllerMap_ in mapsLookup)
			{
				// Bindings found in earlier maps stay in ElementMappingHelper, so later maps only
				// fill tokens that are still missing. Once enough tokens are found, the scan
				// stops.
				if (ElementMappingHelper.Count < actionCount)
				{
					foreach (var map in controllerMap_.AllMaps)
					{
						InputAction inputAction = ReInput.mapping.GetAction(map.actionId);
						// The exact action name wins. Otherwise "name+" is used for a positive
						// contribution or "name-" for a negative one, and "" means the binding is
						// unrelated. For example, an axis binding of "Move" with positive
						// contribution and tokens "Move+;Move-" gives "Move+".
						string target = (actionSplit.Contains(inputAction.name)) ? inputAction.name :
							(map.axisContribution == Pole.Positive && actionSplit.Contains(inputAction.name + "+")) ? inputAction.name + "+" :
							(map.axisContribution == Pole.Negative && actionSplit.Contains(inputAction.name + "-")) ? inputAction.name + "-" : "";
						// The first binding found for a token wins, and later bindings of the same
						// token are ignored.
						if (!string.IsNullOrWhiteSpace(target) && !ElementMappingHelper.ContainsKey(target))
						{
							activeController.GetElementTargets((ControllerElementTarget)map, TempTargetList);
							// A binding that maps to no template element leaves its token
							// unresolved, so a later binding can still supply it.
							if (TempTargetList.Count == 0)
							{
								continue;
							}
							// Only the first template target is used, and its numeric id becomes
							// the enum member name.
							ElementMappingHelper.Add(target, ((ControllerElementIdentifiers)TempTargetList[0].element.id).ToString());
							if (ElementMappingHelper.Count >= actionCount)
							{
								break;
							}
						}
					}
				}

				// Each token is replaced by its element name, and unresolved tokens such as "#"
				// markers are kept verbatim, joined with ";". For example, "Jump;#x" with Jump on
				// element id 4 gives "Action_Bottom_Row_1;#x".
				if (ElementMappingHelper.Count >= actionCount)
				{
					string selector = "";
					for (int i = 0; i < actionSplit.Length; i++)
					{
						string selectorTarget = actionSplit[i];
						if (!ElementMappingHelper.TryGetValue(selectorTarget, out var elementName))
						{
							elementName = selectorTarget;
						}
						selector += elementName;
						if (i < actionSplit.Length - 1)
						{
							selector += ";";
						}
					}

					// Find predefined mapping table.
					var metaTable = TableLookup[PointerTypeManager.PointerType.CONTROLLER].FirstOrDefault(x => x.IsValidForController($"{lastActiveController[0].hardwareTypeGuid};{lastActiveController[0].name}") && (x.ObjectReference as ControllerMetaTable).HasElementMapping(selector));

					// Find generic mapping table.
					if (metaTable == null)
					{
						// Falls back to the last table with this selector, which is the most
						// generic one, without checking whether it accepts this controller.
						metaTable = TableLookup[PointerTypeManager.PointerType.CONTROLLER].LastOrDefault(x => (x.ObjectReference as ControllerMetaTable).HasElementMapping(selector));
					}

					if (metaTable == null)
					{
						// With no table for this selector, the map loop is abandoned and the error
						// below is logged.
						break;
					}

					(metaTable.ObjectReference as ControllerMetaTable).GetElementMapping(selector, out var controllerMeta);
					return controllerMeta;
				}
			}

			// Under EnabledOnly this message is used even when a category filter was also given.
			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				CSDebug.LogError($"Action \"{action}\" not found in enabled joystick maps");
			}
			else if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				CSDebug.LogError($"Action \"{action}\" not found in joystick map {controllerMap.Quoted()}");
			}
			else
			{
				CSDebug.LogError($"Action \"{action}\" not found in any joystick map.");
			}
			return default;
		}

		/// <summary>
		/// Works like GetJoystickMeta, but searches keyboard maps followed by mouse maps. Element
		/// names come from the binding's elementIdentifierName instead of a template, and the key
		/// and modifiers of a binding are passed on to the table.
		/// </summary>
		static ControllerMetaTable.ControllerMetaElementContainer GetKeyboardMeta(Player player, string action, string controllerMap, ControllerMapSelector mapSelector)
		{
			if (!TableLookup.Contains(PointerTypeManager.PointerType.MOUSE))
			{
				return default;
			}

			// Same token rules as GetJoystickMeta, so "#" tokens are not counted toward
			// actionCount.
			var actionSplit = action.Split(';');
			var actionCount = actionSplit.Count(x => !x.StartsWithFast("#"));

			IEnumerable<ControllerMap> mapsLookup = null;
			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				if (lastActiveController[0] != null)
				{
					mapsLookup = player.controllers.maps.GetMaps(ControllerType.Keyboard, lastActiveController[0].id).Where(x => x.enabled);
				}
				if (lastActiveController[1] != null)
				{
					if (mapsLookup == null)
					{
						mapsLookup = player.controllers.maps.GetMaps(ControllerType.Mouse, lastActiveController[1].id).Where(x => x.enabled);
					}
					else
					{
						mapsLookup = mapsLookup.Concat(player.controllers.maps.GetMaps(ControllerType.Mouse, lastActiveController[1].id).Where(x => x.enabled));
					}
				}
			}
			else
			{
				if (lastActiveController[0] != null)
				{
					mapsLookup = player.controllers.maps.GetMaps(ControllerType.Keyboard, lastActiveController[0].id);
				}
				if (lastActiveController[1] != null)
				{
					if (mapsLookup == null)
					{
						mapsLookup = player.controllers.maps.GetMaps(ControllerType.Mouse, lastActiveController[1].id);
					}
					else
					{
						mapsLookup = mapsLookup.Concat(player.controllers.maps.GetMaps(ControllerType.Mouse, lastActiveController[1].id));
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				mapsLookup = mapsLookup.Where(x => ReInput.mapping.GetMapCategory(x.categoryId).name == controllerMap);
			}
			mapsLookup = mapsLookup.OrderByDescending(x => x.enabled);

			// KeyCode's default is KeyCode.None.
			KeyCode modifierKey1 = default;
			KeyCode modifierKey2 = default;
			KeyCode modifierKey3 = default;
			KeyCode keyCode = default;

			foreach (var controllerMap_ in mapsLookup)
			{
				if (ElementMappingHelper.Count < actionCount)
				{
					foreach (var map in controllerMap_.AllMaps)
					{
						InputAction inputAction = ReInput.mapping.GetAction(map.actionId);
						string target = (actionSplit.Contains(inputAction.name)) ? inputAction.name :
							(map.axisContribution == Pole.Positive && actionSplit.Contains(inputAction.name + "+")) ? inputAction.name + "+" :
							(map.axisContribution == Pole.Negative && actionSplit.Contains(inputAction.name + "-")) ? inputAction.name + "-" : "";
						// Checking that the token list contains the target also discards the ""
						// produced for unrelated bindings.
						if (actionSplit.Contains(target) && !ElementMappingHelper.ContainsKey(target))
						{
							ElementMappingHelper.Add(target, map.elementIdentifierName);

							// Key data is taken from the first resolved binding whose keyCode is
							// not None. A binding with KeyCode.None does not block a later one
							// from supplying the key and its modifiers.
							if (keyCode == default)
							{
								modifierKey1 = GetModifierKeyCode(map.modifierKey1);
								modifierKey2 = GetModifierKeyCode(map.modifierKey2);
								modifierKey3 = GetModifierKeyCode(map.modifierKey3);
								keyCode = map.keyCode;
							}

							if (ElementMappingHelper.Count >= actionCount)
							{
								break;
							}
						}
					}
				}

				if (ElementMappingHelper.Count >= actionCount)
				{
					string selector = "";
					for (int i = 0; i < actionSplit.Length; i++)
					{
						string selectorTarget = actionSplit[i];
						if (!ElementMappingHelper.TryGetValue(selectorTarget, out var elementName))
						{
							elementName = selectorTarget;
						}
						selector += elementName;
						if (i < actionSplit.Length - 1)
						{
							selector += ";";
						}
					}

					// Find predefined mapping table.
					var metaTable = TableLookup[PointerTypeManager.PointerType.MOUSE].FirstOrDefault(x => (x.IsValidForController(lastActiveController[0].name) || x.IsValidForController(lastActiveController[1].name)) && (x.ObjectReference as ControllerMetaTable).HasElementMapping(selector));

					// Find generic mapping table.
					if (metaTable == null)
					{
						// Most generic keyboard/mouse table that knows this selector, chosen
						// whatever the active device names.
						metaTable = TableLookup[PointerTypeManager.PointerType.MOUSE].LastOrDefault(x => (x.ObjectReference as ControllerMetaTable).HasElementMapping(selector));
					}

					if (metaTable == null)
					{
						break;
					}

					(metaTable.ObjectReference as ControllerMetaTable).GetElementMapping(selector, out var controllerMeta, ControllerMetaTable.PopulateContainerKeyCodes(keyCode, modifierKey1, modifierKey2, modifierKey3));
					// The key and modifiers captured during the scan were handed to the table
					// through PopulateContainerKeyCodes, so the result carries them.
					return controllerMeta;
				}
			}

			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				CSDebug.LogError($"Action \"{action}\" not found in enabled Keyboard or Mouse maps");
			}
			else if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				CSDebug.LogError($"Action \"{action}\" not found in Keyboard or Mouse map {controllerMap.Quoted()}");
			}
			else
			{
				CSDebug.LogError($"Action \"{action}\" not found in any Keyboard or Mouse map.");
			}
			return default;
		}

		/// <summary>
		/// Converts a Rewired modifier to the left-hand Unity key. ModifierKey.None and any other
		/// value give 0, which is KeyCode.None.
		/// </summary>
		static KeyCode GetModifierKeyCode(ModifierKey modifierKey)
		{
			switch (modifierKey)
			{
				case ModifierKey.Shift:
					return KeyCode.LeftShift;
				case ModifierKey.Control:
					return KeyCode.LeftControl;
				case ModifierKey.Alt:
					return KeyCode.LeftAlt;
				case ModifierKey.Command:
					return KeyCode.LeftCommand;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Same scan as the keyboard resolver but over custom controller maps. There is no
		/// controller-specific pass here, so the first table in TableLookup order that knows the
		/// selector is used.
		/// </summary>
		static ControllerMetaTable.ControllerMetaElementContainer GetCustomMeta(Player player, string action, string controllerMap, ControllerMapSelector mapSelector, PointerTypeManager.PointerType pointerType)
		{
			if (!TableLookup.Contains(pointerType))
			{
				return default;
			}

			// Same token rules as the other resolvers.
			var actionSplit = action.Split(';');
			var actionCount = actionSplit.Count(x => !x.StartsWithFast("#"));

			IEnumerable<ControllerMap> mapsLookup;
			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				mapsLookup = player.controllers.maps.GetMaps(ControllerType.Custom, lastActiveController[0].id).Where(x => x.enabled);
			}
			else
			{
				mapsLookup = player.controllers.maps.GetMaps(ControllerType.Custom, lastActiveController[0].id);
			}

			if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				mapsLookup = mapsLookup.Where(x => ReInput.mapping.GetMapCategory(x.categoryId).name == controllerMap);
			}
			mapsLookup = mapsLookup.OrderByDescending(x => x.enabled);

			var activeController = lastActiveController[0].GetTemplate<IGamepadTemplate>();

			foreach (var controllerMap_ in mapsLookup)
			{
				if (ElementMappingHelper.Count < actionCount)
				{
					foreach (var map in controllerMap_.AllMaps)
					{
						InputAction inputAction = ReInput.mapping.GetAction(map.actionId);
						string target = (actionSplit.Contains(inputAction.name)) ? inputAction.name :
							(map.axisContribution == Pole.Positive && actionSplit.Contains(inputAction.name + "+")) ? inputAction.name + "+" :
							(map.axisContribution == Pole.Negative && actionSplit.Contains(inputAction.name + "-")) ? inputAction.name + "-" : "";
						if (actionSplit.Contains(target) && !ElementMappingHelper.ContainsKey(target))
						{
							ElementMappingHelper.Add(target, map.elementIdentifierName);
							if (ElementMappingHelper.Count >= actionCount)
							{
								break;
							}
						}
					}
				}

				if (ElementMappingHelper.Count >= actionCount)
				{
					string selector = "";
					for (int i = 0; i < actionSplit.Length; i++)
					{
						string selectorTarget = actionSplit[i];
						if (!ElementMappingHelper.TryGetValue(selectorTarget, out var elementName))
						{
							elementName = selectorTarget;
						}
						selector += elementName;
						if (i < actionSplit.Length - 1)
						{
							selector += ";";
						}
					}

					// Find predefined mapping table.
					var metaTable = TableLookup[pointerType].FirstOrDefault(x => (x.ObjectReference as ControllerMetaTable).HasElementMapping(selector));

					// No table knows the selector, so the search ends and the error below is
					// logged.
					if (metaTable == null)
					{
						break;
					}

					(metaTable.ObjectReference as ControllerMetaTable).GetElementMapping(selector, out var controllerMeta);
					return controllerMeta;
				}
			}

			if (mapSelector == ControllerMapSelector.EnabledOnly)
			{
				CSDebug.LogError($"Action \"{action}\" not found in enabled custom maps");
			}
			else if (!string.IsNullOrWhiteSpace(controllerMap))
			{
				CSDebug.LogError($"Action \"{action}\" not found in custom map {controllerMap.Quoted()}");
			}
			else
			{
				CSDebug.LogError($"Action \"{action}\" not found in any custom map.");
			}
			return default;
		}

		/// <summary>
		/// Returns the Rewired action ruleset of the hardware joystick map table that best fits the
		/// active joystick. If none accepts it, the most generic such table is used, and "" is
		/// returned when there is none at all.
		/// </summary>
		public static string GetJoystickRuleset()
		{
			var player = ReInput.players.GetPlayer(0);
			// Refreshing as CONTROLLER makes slot 0 hold a joystick, or null if the player has
			// none.
			UpdateLastActiveController(player, PointerTypeManager.PointerType.CONTROLLER);

			var bestMatch = lastActiveController[0] == null ? null : TableLookup[PointerTypeManager.PointerType.CONTROLLER].FirstOrDefault(x => x.IsValidForController($"{lastActiveController[0].hardwareTypeGuid};{lastActiveController[0].name}") && x.ObjectReference is ControllerMetaTable_HardwareJoystickMap);
			
			if(bestMatch == null)
			{
				bestMatch = TableLookup[PointerTypeManager.PointerType.CONTROLLER].LastOrDefault(x => x.ObjectReference is ControllerMetaTable_HardwareJoystickMap);
			}

			if (bestMatch != null)
			{
				return (bestMatch.ObjectReference as ControllerMetaTable_HardwareJoystickMap).RewiredActionRuleset;
			}
			return "";
		}

		/// <summary>
		/// Returns the serialized profile used for touch devices.
		/// </summary>
		public static VibrationImpulseHardwareProfile GetTouchDeviceVibrationProfile()
		{
			return instance.touchDeviceVibrationProfile;
		}

		/// <summary>
		/// Returns the serialized profile used for XR devices.
		/// </summary>
		public static VibrationImpulseHardwareProfile GetXRDeviceVibrationProfile()
		{
			return instance.xrDeviceVibrationProfile;
		}

		/// <summary>
		/// Finds matching Gamepad Vibration Settings for specific Gamepad. If Joystick is null or platform is not supported (Mobile etc.), null will be returned.
		/// </summary>
		/// <param name="joystick">Gamepad for which to retreive Gamepad Vibration Settings. If null, last active Joystick is used.</param>
		/// <returns></returns>
		public static VibrationImpulseHardwareProfile GetJoystickVibrationProfile(Joystick joystick = null)
		{
			if (joystick == null)
			{
				joystick = ReInput.players.GetPlayer(0).controllers.GetLastActiveController<Joystick>();
			}
			if (joystick == null)
			{
				return null;
			}

			// Guid.ToString() produces the lowercase hyphenated form, the same format as
			// DefaultControllerHardwareTypeGUID, so the comparison below can match.
			string guid = joystick.hardwareTypeGuid.ToString();

			VibrationImpulseHardwareProfile rtn = null;
			// Joysticks with this shared GUID are matched by name first. An unknown name yields an
			// empty sequence, so rtn stays null.
			if (guid == DefaultControllerHardwareTypeGUID)
			{
				rtn = HardwareVibrationProfilesLookupFallback[joystick.name]?.FirstOrDefault();
			}
			if (rtn != null)
			{
				return rtn;
			}
			// Used when the GUID differs from the shared one or the name found nothing. Returns
			// null when no profile is registered for the GUID.
			return HardwareVibrationProfilesLookup[joystick.hardwareTypeGuid]?.FirstOrDefault();
		}

		/// <summary>
		/// Retrieves controller controls prefab.
		/// </summary>
		/// <remarks>Determines controller based on joystick "<see cref="Joystick.hardwareTypeGuid"/>;<see cref="Controller.name"/>" tag. Some effects only react on "<see cref="Joystick.hardwareTypeGuid"/>" or "<see cref="Controller.name"/>".</remarks>
		/// <returns><see cref="GameObject"/> containing controller controls prefab.</returns>
		public static GameObject GetControllerControlsPrefab()
		{
			// Uses the pointer type that pointerTypeManager last reported.
			return GetControllerControlsPrefab(instance.pointerTypeManager.LastPointerType);
		}

		/// <inheritdoc cref="GetControllerControlsPrefab()"/>
		public static GameObject GetControllerControlsPrefab(PointerTypeManager.PointerType pointerType)
		{
			var player = ReInput.players.GetPlayer(0);
			// Slots are refreshed first because both branches below read lastActiveController.
			UpdateLastActiveController(player, pointerType);

			switch (pointerType)
			{
				case PointerTypeManager.PointerType.MOUSE:
					// A table matches if it accepts either the keyboard name or the mouse name.
					// Otherwise the most generic keyboard/mouse table is taken next.
					var meta_MOUSE = TableLookup[PointerTypeManager.PointerType.MOUSE].FirstOrDefault(x => (x.IsValidForController(lastActiveController[0].name) || x.IsValidForController(lastActiveController[1].name)) && x.ObjectReference is ControllerMetaTable);
					if (meta_MOUSE == null)
					{
						meta_MOUSE = TableLookup[PointerTypeManager.PointerType.MOUSE].LastOrDefault(x => x.ObjectReference is ControllerMetaTable);
					}
					if (meta_MOUSE != null)
					{
						return (meta_MOUSE.ObjectReference as ControllerMetaTable).GetControlsPrefab();
					}
					break;
				case PointerTypeManager.PointerType.CONTROLLER:
					// A joystick table must accept the "hardwareTypeGuid;name" tag. When no
					// joystick exists, the search skips straight to the most generic table.
					var meta_CONTROLLER = lastActiveController[0] == null ? null : TableLookup[PointerTypeManager.PointerType.CONTROLLER].FirstOrDefault(x => x.IsValidForController($"{lastActiveController[0].hardwareTypeGuid};{lastActiveController[0].name}") && x.ObjectReference is ControllerMetaTable);
					if (meta_CONTROLLER == null)
					{
						meta_CONTROLLER = TableLookup[PointerTypeManager.PointerType.CONTROLLER].LastOrDefault(x => x.ObjectReference is ControllerMetaTable);
					}
					if (meta_CONTROLLER != null)
					{
						// The same tag is passed so the table can pick a prefab for this joystick,
						// or null when there is no joystick.
						return (meta_CONTROLLER.ObjectReference as ControllerMetaTable).GetControlsPrefab(lastActiveController[0] == null ? null : $"{lastActiveController[0].hardwareTypeGuid};{lastActiveController[0].name}");
					}
					break;
			}

			// Reached by other pointer types and by MOUSE or CONTROLLER when no table was found.
			// It logs an error and returns null if the pointer type has no table.
			var meta_ANY = TableLookup[pointerType].LastOrDefault(x => x.ObjectReference is ControllerMetaTable);
			if (meta_ANY != null)
			{
				return (meta_ANY.ObjectReference as ControllerMetaTable).GetControlsPrefab();
			}
			CSDebug.LogError("GetControllerControlsPrefab not found.");
			return null;
		}

		/// <summary>
		/// Debug panel listing the controller, keyboard/mouse and TOUCH tables, each marked valid
		/// or invalid against the current slot-0 controller. The cursor is returned after the
		/// indents have been undone.
		/// </summary>
		[CheatGuiCustomContent]
		Cursor DrawCheatGUI(Cursor cursor, bool isRenderPass)
		{
			var controllerTables = TableLookup[PointerTypeManager.PointerType.CONTROLLER];
			var mouseTables = TableLookup[PointerTypeManager.PointerType.MOUSE];
			var customTables = TableLookup[PointerTypeManager.PointerType.TOUCH];

			if (lastActiveController[0] != null)
			{
				CheatGui.Label(ref cursor, isRenderPass, $"Last active Controller: {lastActiveController[0]?.hardwareTypeGuid}", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
				CheatGui.Label(ref cursor, isRenderPass, $"Name: {lastActiveController[0]?.name}", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			}

			CheatGui.Label(ref cursor, isRenderPass, $"Joystick maps ({controllerTables.Count()})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			// Each Indent(20) is paired with an Indent(-20), so later content starts at the
			// original indentation.
			cursor.Indent(20);
			foreach (RewiredInputActionControllerMetaHanderMetaTable item in controllerTables)
			{
				// Uses the same "hardwareTypeGuid;name" tag as the joystick lookups. When no
				// controller is active, both parts are empty and the tag is just ";".
				bool valid = item.IsValidForController($"{lastActiveController[0]?.hardwareTypeGuid};{lastActiveController[0]?.name}");
				CheatGui.Label(ref cursor, isRenderPass, $"{item.ObjectReference.name} ({(valid ? "valid" : "invalid")})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			}
			cursor.Indent(-20);

			CheatGui.Label(ref cursor, isRenderPass, $"Keyboard/Mouse maps ({mouseTables.Count()})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			cursor.Indent(20);
			foreach (RewiredInputActionControllerMetaHanderMetaTable item in mouseTables)
			{
				// Only slot 0's name is tested, so a table that matches the mouse name alone is
				// shown as invalid here.
				bool valid = item.IsValidForController($"{lastActiveController[0]?.name}");
				CheatGui.Label(ref cursor, isRenderPass, $"{item.ObjectReference.name} ({(valid ? "valid" : "invalid")})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			}
			cursor.Indent(-20);

			CheatGui.Label(ref cursor, isRenderPass, $"Custom maps ({customTables.Count()})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			cursor.Indent(20);
			foreach (RewiredInputActionControllerMetaHanderMetaTable item in customTables)
			{
				bool valid = item.IsValidForController($"{lastActiveController[0]?.name}");
				CheatGui.Label(ref cursor, isRenderPass, $"{item.ObjectReference.name} ({(valid ? "valid" : "invalid")})", labelStyle: CheatGui.CheatGUILabelStyle.Metrics);
			}
			cursor.Indent(-20);
			return cursor;
		}
	}
}
