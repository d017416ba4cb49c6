/*
 * Singleton that maps Rewired actions to a sprite and material for the running platform. On the
 * first GetSprite call, Initialize fills a static dictionary keyed by identifier string. It adds
 * the current platform container's entries first, then entries from the first container as a
 * fallback where an identifier is still missing; elements without a sprite are skipped. GetSprite
 * takes player 0's joystick and finds bindings for each ';'-separated action in its maps. It turns
 * each bound gamepad template element into an enum name, joins the names with ';' and looks that
 * key up in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;
using CheatGuiInvokable = ZALVETIA.Essentials.CheatGui.CheatGuiInvokableAttribute;

namespace  ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredActionToSpriteMapping : SingletonInitializationBehaviour<RewiredActionToSpriteMapping>
	{
		[SerializeField]
		List<PlatformContainer> platforms = new List<PlatformContainer>() { new PlatformContainer() };

        [Serializable]
        public class PlatformContainer
        {
	        public PlatformHelper.Platform platform;
            public List<PlatformElements> elements = new List<PlatformElements>();
        }

		[Serializable]
        public class PlatformElements
        {
			public string identifierString;
			public SpriteAndMaterial spriteAndMaterial = new SpriteAndMaterial();
        }
        
        [Serializable]
        public class SpriteAndMaterial
        {
	        public Sprite sprite;
	        public Material spriteMaterial;
        }
		
		/// <summary>
		/// Template element ids are cast to this enum and its member names become lookup keys, e.g.
		/// id 4 gives "Action_Bottom_Row_1"; ids outside 0 to 22 yield the bare number as text.
		/// </summary>
		public enum ControllerElementIdentifiers
		{
			Left_Stick_X = 0,
			Left_Stick_Y = 1,
			Right_Stick_X = 2,
			Right_Stick_Y = 3,
			Action_Bottom_Row_1 = 4,
			Action_Bottom_Row_2 = 5,
			Action_Bottom_Row_3 = 6,
			Action_Top_Row_1 = 7,
			Action_Top_Row_2 = 8,
			Action_Top_Row_3 = 9,
			Left_Shoulder_1 = 10,
			Left_Shoulder_2 = 11,
			Right_Shoulder_1 = 12,
			Right_Shoulder_2 = 13,
			Center_1 = 14,
			Center_2 = 15,
			Center_3 = 16,
			Left_Stick_Press = 17,
			Right_Stick_Press = 18,
			D_Pad_Up = 19,
			D_Pad_Right = 20,
			D_Pad_Down = 21,
			D_Pad_Left = 22
		}

		/// <summary>
		/// Static state shared by all calls and filled once by Initialize from the singleton
		/// instance.
		/// </summary>
		static PlatformContainer fallbackContainer = null;
		static PlatformContainer selectedContainer = null;
		static Dictionary<string, PlatformElements> elementMappings = new Dictionary<string, PlatformElements>();
		static bool isInitialized = false;

		static void Initialize()
		{
			if (isInitialized)
			{
				return;
			}

			isInitialized = true;

            
			// The first configured container, whatever its platform, serves as fallback for
			// missing identifiers.
			fallbackContainer = instance.platforms.FirstOrDefault();
            
            //--- Special Workaround for Android TV Box
            if (PlatformHelper.GetPlatform() == PlatformHelper.Platform.AndroidTV && SystemInfo.deviceModel.Contains("NVIDIA SHIELD"))
            {
				// On AndroidTV, for one specific device model, the AndroidTV container is
				// selected.
				selectedContainer = instance.platforms.FirstOrDefault(x => x.platform == PlatformHelper.Platform.AndroidTV);
			}
			else
			{
                selectedContainer = instance.platforms.FirstOrDefault(x => x.platform == PlatformHelper.GetPlatform());
			}
            //--- End Special Workaround 

			if (selectedContainer != null)
			{
				foreach (PlatformElements se in selectedContainer?.elements)
				{
					if (se.spriteAndMaterial.sprite != null)
					{
						// Dictionary.Add throws on a repeated identifierString, so identifiers
						// with sprites must be unique within the selected container.
						elementMappings.Add(se.identifierString, se);
					}
				}
			}

			//Add all fallback elements not yet added
			foreach (PlatformElements fe in fallbackContainer?.elements)
			{
				if (fe.spriteAndMaterial.sprite == null)
				{
					continue;
				}

				// An entry from the platform container wins over a fallback entry with the same
				// identifier.
				if (elementMappings.ContainsKey(fe.identifierString))
				{
					continue;
				}
						
				elementMappings.Add(fe.identifierString, fe);
			}
		}

		/// <summary>
		/// Reused buffers, cleared at the start of each GetSprite call.
		/// </summary>
		static IList<ControllerTemplateElementTarget> _tempTargetList = new List<ControllerTemplateElementTarget>(2);
		static readonly Dictionary<string, string> elementMappingHelper = new Dictionary<string, string>();

		public static SpriteAndMaterial GetSprite(string actionName, string activeMapWithCategory = null, string specificMapEvenDisabled = null)
		{
			Initialize();

			string[] actions = actionName.Split(';');
			// Parts starting with "#" are not counted as actions. Example: "Submit;#x;Cancel"
			// gives actionCount 2, and the binding search stops once both are found.
			int actionCount = actions.Count(x => !x.StartsWithFast("#"));

			Player p = ReInput.players.GetPlayer(0);

			_tempTargetList.Clear();
			elementMappingHelper.Clear();

			// Prefers the joystick used last, then the first connected one; with no joystick there
			// is no sprite.
			Controller controller = p.controllers.GetLastActiveController(ControllerType.Joystick);
			if (controller == null)
			{
				controller = p.controllers.Joysticks.FirstOrDefault();
			}

			if (controller == null)
			{
				return null;
			}

			IEnumerable<ControllerMap> maps;

			// Without a specific map only enabled maps are searched; with one, maps of that
			// category name are used whether enabled or not.
			if (string.IsNullOrWhiteSpace(specificMapEvenDisabled))
			{
				maps = p.controllers.maps.GetMaps(ControllerType.Joystick, controller.id).Where(x => x.enabled);
			} else
			{
				maps = p.controllers.maps.GetMaps(ControllerType.Joystick, controller.id).Where(x => ReInput.mapping.GetMapCategory(x.categoryId).name == specificMapEvenDisabled);
			}
						
			
			if (maps != null)
			{
				IGamepadTemplate gamePad = controller.GetTemplate<IGamepadTemplate>();
				// Without a gamepad template, bindings cannot be turned into element ids.
				if (gamePad == null)
				{
					return null;
				}
				
				List<ControllerMap> tempMaps = maps.ToList();
				
				for (int mapIndex = 0; mapIndex < tempMaps.Count; mapIndex++)
				{
					var map = tempMaps[mapIndex];
					// An optional category name narrows the search further to maps of that
					// category.
					if (!string.IsNullOrWhiteSpace(activeMapWithCategory))
					{
						if (ReInput.mapping.GetMapCategory(map.categoryId).name != activeMapWithCategory)
						{
							continue;
						}
					}

					var allmaps = map.AllMaps;
					for (int i = 0; i < allmaps.Count; i++)
					{
						ActionElementMap am = allmaps[i];
						
						InputAction inputAction = ReInput.mapping.GetAction(am.actionId);
						// Only the first binding found for each action name is used.
						if (!actions.Contains(inputAction.name) ||
						    elementMappingHelper.ContainsKey(inputAction.name))
						{
							continue;
						}

						gamePad.GetElementTargets(am, _tempTargetList);
						if (_tempTargetList.Count == 0)
						{
							continue;
						}
						
						// Only the first target element of a binding is used.
						elementMappingHelper.Add(inputAction.name, ((ControllerElementIdentifiers) _tempTargetList[0].element.id).ToString());

						if (elementMappingHelper.Count >= actionCount)
						{
							break;
						}
					}

					// A map with no matching binding is skipped and the next map is tried.
					if (elementMappingHelper.Count == 0)
					{
						continue;
					}
					
					// Example: "Submit;Cancel" bound to element ids 4 and 5 gives
					// "Action_Bottom_Row_1;Action_Bottom_Row_2". A part with no binding, such as
					// "#x", is copied unchanged into the key.
					string elementIdentifier = "";
					for (var i = 0; i < actions.Length; i++)
					{
						string loopAction = actions[i];
						if (!elementMappingHelper.TryGetValue(loopAction, out var found))
						{
							found = loopAction;
						}
						elementIdentifier += found;
						if (i < actions.Length - 1)
						{
							elementIdentifier += ";";
						}
					}

					// The first map that yields any binding decides the result; a missing key
					// returns null without trying later maps.
					if (!elementMappings.TryGetValue(elementIdentifier, out PlatformElements pe))
					{
						Debug.LogErrorFormat("No sprite definition found for action \"" + actionName + "\"");
						return null;
					}
					return pe.spriteAndMaterial;
				}
			}

			// Reached only when no searched map contains a binding for any of the actions.
			if (string.IsNullOrWhiteSpace(specificMapEvenDisabled))
			{
				Debug.LogErrorFormat("Action \"" + actionName + "\" not found in currently active maps");
			} else
			{
				Debug.LogErrorFormat("Action \"" + actionName + "\" not found in map " + specificMapEvenDisabled.Quoted());
			}
			return null;
		}

		/// <summary>
		/// Invoked from the cheat GUI; it only runs the lookup so that its errors are logged, and
		/// discards the sprite.
		/// </summary>
		[CheatGuiInvokable(true, true)]
		void Test(string actionName)
		{
			GetSprite(actionName);
		}
	}
}
