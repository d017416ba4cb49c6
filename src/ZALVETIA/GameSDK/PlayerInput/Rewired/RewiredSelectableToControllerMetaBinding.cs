/*
 * Binds a RewiredSelectable source to controller meta data about how its action is bound. GetData
 * returns Default when the component is inactive, when the source handles no action, or, if
 * requested, when the selectable is not interactable. Otherwise it picks a controller map by
 * MapSelector and queries RewiredControllerMetaHandler, either in general or for one fixed pointer
 * type. While enabled, the binding is refreshed on every ControllerMetaChanged.
 */
using System;
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
	public class RewiredSelectableToControllerMetaBinding : ServiceToBinding<RewiredSelectable, ControllerMetaTable.ControllerMetaElementContainer>
	{
		/// <summary>
		/// The values are bit flags but are used as a single choice; a combined value matches no
		/// case and leaves Default.
		/// </summary>
		public enum MapSelector
		{
			CurrentActiveMap = 1 << 0,
			FirstMatchingInputFocusStackMap = 1 << 1,
			SpecificMap = 1 << 2,
		}
		
		[SerializeField]
		[Tooltip("CurrentActiveMap: Only search in currently active rewired-map for action.\n" +
		         "FirstMatchingInputFocusStackMap: Search InputFocusStack upwards for first one with mapping for the current selectable and use the defined map. Even if map is disabled\n" +
		         "SpecificMap: Use the specific map defined in \"\". Even if map is disabled")]
		MapSelector mapSelector = MapSelector.CurrentActiveMap;
		[SerializeField]
		[Tooltip("Only used when mapSelector == MapSelector.SpecificMap")]
		string specificMap;
		
		/// <summary>
		/// When true, queries go through the overload that takes specificPointerType.
		/// </summary>
		[SerializeField]
		bool forSpecificPointerType;
		[SerializeField]
		PointerTypeManager.PointerType specificPointerType;

		[SerializeField]
		[Tooltip("if true: if selectable is not interactable this will bind to default")]
		bool interactableOnly = false;

		protected override ControllerMetaTable.ControllerMetaElementContainer GetData()
		{
			// Both checks are needed: isActiveAndEnabled covers the component itself, and
			// activeInHierarchy covers the GameObject.
			if (!isActiveAndEnabled ||
			    !gameObject.activeInHierarchy)
			{
				return ControllerMetaTable.ControllerMetaElementContainer.Default;
			}
			if(!Source.Handling.HasFlag(RewiredSelectable.HandlingEnum.ListenOnAction) &&
			   !Source.Handling.HasFlag(RewiredSelectable.HandlingEnum.DummyAction))
			{
				return ControllerMetaTable.ControllerMetaElementContainer.Default;
			}

			// This checks the Unity Selectable's interactable state, not Performable.
			if (interactableOnly &&
			    !Source.Selectable.IsInteractable())
			{
				return ControllerMetaTable.ControllerMetaElementContainer.Default;
			}
			
			ControllerMetaTable.ControllerMetaElementContainer ret = ControllerMetaTable.ControllerMetaElementContainer.Default;
			
			
			//Use active map if "first matching" and action is performable
			MapSelector selectedMapSelector = mapSelector == MapSelector.FirstMatchingInputFocusStackMap &&
			                                  Source.Performable ? MapSelector.CurrentActiveMap : mapSelector;
			
			// Example: FirstMatchingInputFocusStackMap with Performable true uses the active maps;
			// with Performable false it uses the map of the topmost stack whose name the source
			// lists.
			switch (selectedMapSelector)
			{
				case MapSelector.FirstMatchingInputFocusStackMap:
					if (forSpecificPointerType)
					{
						// The lookup searches stacks from the most recently enabled down and
						// returns null when no name matches.
						ret = RewiredControllerMetaHandler.GetActionMeta(specificPointerType, Source.Action, 
							InputFocusStack.GetFirstMatchingStackControllerMap(Source.InputFocusStackNames), 
							RewiredControllerMetaHandler.ControllerMapSelector.AllowDisabled);
					} else
					{
						ret = RewiredControllerMetaHandler.GetActionMeta(Source.Action, 
							InputFocusStack.GetFirstMatchingStackControllerMap(Source.InputFocusStackNames), 
							RewiredControllerMetaHandler.ControllerMapSelector.AllowDisabled);
					}
					break;
				case MapSelector.CurrentActiveMap:
					if (forSpecificPointerType)
					{
						// A null map together with EnabledOnly searches the enabled maps.
						ret = RewiredControllerMetaHandler.GetActionMeta(specificPointerType, Source.Action, null, 
							RewiredControllerMetaHandler.ControllerMapSelector.EnabledOnly);
					} else {
						ret = RewiredControllerMetaHandler.GetActionMeta(Source.Action, null, 
							RewiredControllerMetaHandler.ControllerMapSelector.EnabledOnly);
					}
					break;
				case MapSelector.SpecificMap:
					// An empty specificMap is logged and Default is returned.
					if (string.IsNullOrWhiteSpace(specificMap))
					{
						CSDebug.LogError("MapSelector.SpecificMap is set but no specificMap is defined!", this);
						break;
					}
					if (forSpecificPointerType)
					{
						ret = RewiredControllerMetaHandler.GetActionMeta(specificPointerType, Source.Action, specificMap, 
							RewiredControllerMetaHandler.ControllerMapSelector.AllowDisabled);
					} else {
						ret = RewiredControllerMetaHandler.GetActionMeta(Source.Action, specificMap, 
							RewiredControllerMetaHandler.ControllerMapSelector.AllowDisabled);
					}
					break;
			}

			return ret;
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();

			// Paired with the removal in OnDisableEx, so disabled components get no refreshes.
			RewiredControllerMetaHandler.ControllerMetaChanged += RewiredControllerMetaHandler_ControllerMetaChanged;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			RewiredControllerMetaHandler.ControllerMetaChanged -= RewiredControllerMetaHandler_ControllerMetaChanged;
		}

		private void RewiredControllerMetaHandler_ControllerMetaChanged()
		{
			UpdateBinding();
		}
	}
}
