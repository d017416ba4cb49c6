using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelroDex
{
	/// <summary>
	/// Robust solution to store the construction state in the save game.
	/// - App Pause
	/// - AutoSave Events
	/// - Reload
	/// - Selecting a new construction
	/// - Possible that the selected construction spot gets removed from binding after pressing rot alt+f4 to quick exit the game (ex)
	/// </summary>
	public class SelectedConstructionSpotSavegameHandler : SingletonInitializationBehaviour<SelectedConstructionSpotSavegameHandler>, ILayerStateCallbackOrder
	{
		/// <summary>
		/// Returns -1 so the layer state callback of this handler runs before the constructions
		/// handler reacts to the same transition.
		/// </summary>
		public int LayerStateCallbackOrder
		{
			get
			{
				return -1; // this one has to be before the construction handler.
			}
		}

		[Injected]
		private ConstructionsHandler constructionsHandler = null;
		[Injected]
		private IBinding<ConstructionSpot> selectedConstructionSpotBinding = null;
		[SerializeField]
		private string selectedConstructionSpotBindingName = null;
		[Injected]
		private RootBinding<int> selectedSlotIdxBinding = null; // Save game slot will track what model the player is current using
		[SerializeField]
		private string selectedSlotIdxBindingName = null;
		[Injected]
		private StateManager stateManager = null;
		[SerializeField]
		private string stateManagerName = null;
		[SerializeField]
		private List<LayerStateTransition> autoSaveSelectedSpotTransitions;

		[Injected]
		private ConstructionsProfile constructionsProfile = null;

		/// <summary>
		/// The layers whose changes trigger StateManager_LayerStateChanged: every layer of the
		/// autosave transitions plus "Diorama".
		/// </summary>
		private IEnumerable<string> ObservedLayers
		{
			get
			{
				// take all transitions out of the diorama into consideration (Main Game, Bridge Test etc.)
				return autoSaveSelectedSpotTransitions.Select(x => x.Layer).Append("Diorama");
			}
		}

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out constructionsProfile),
				GetService(out constructionsHandler),
				GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
				GetService(out stateManager, stateManagerName),
				GetService(out selectedSlotIdxBinding, selectedSlotIdxBindingName)
			);
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();

			// Listeners are added in OnEnableEx and removed in OnDisableEx, so a disabled handler
			// never saves or loads.
			StateManager.AddListener(StateManager_LayerStateChanged, ObservedLayers, stateManager);

			selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;

			constructionsProfile.BeforeSerialize += ConstructionsProfile_BeforeSerialize;
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();

			StateManager.RemoveListener(StateManager_LayerStateChanged);

			selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;

			constructionsProfile.BeforeSerialize -= ConstructionsProfile_BeforeSerialize;
		}

		/// <summary>
		/// Runs just before the profile is serialized. The current spot is written only when the
		/// diorama is in ConstructionSpot and in BuildMode, and neither menu screen is open.
		/// </summary>
		private void ConstructionsProfile_BeforeSerialize()
		{
			// only save if we have the diorama inside our state layers, otherwise we could be during the load process
			if (!StateManager.IsSet("Diorama", "ConstructionSpot", stateManager))
			{
				return;

			}

			// only save when we are actually in the build mode
			if (!StateManager.IsSet("ConstructionSpot", "BuildMode", stateManager))
			{
				return;
			}

			if (StateManager.IsSet("Screens", "Menu", stateManager))
			{
				// no saving if the option menu is open
				return;
			}

			if (StateManager.IsSet("Screens", "SpotMenu", stateManager))
			{
				// no saving if the option menu is open
				return;
			}

			// save the current model - we are still in a good state
			SaveCurrentConstruction();
		}

		/// <summary>
		/// The slot index listener is removed before the new spot's slot is applied, so
		/// SetImmediate does not trigger a load or save into the wrong spot.
		/// </summary>
		private void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
		{
			if (before != null)
			{
				// Unregister from update when switching
				selectedSlotIdxBinding.DataChanged -= SelectedSlotIdxBinding_DataChanged;
			}
			if (after != null)
			{
				// We are still setting up this new selected spot... do not save! Will override config memory!
				int selectedSlotIdx;
				// The slot name is parsed with the invariant culture. A name that is not an
				// integer falls back to slot 0.
				if (!int.TryParse(constructionsHandler.GetSavegameSlotName(after), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out selectedSlotIdx))
				{
					selectedSlotIdx = 0;
				}
				// The index is set before the listener is attached again, so this initial
				// assignment does not reach SelectedSlotIdxBinding_DataChanged.
				selectedSlotIdxBinding.SetImmediate(selectedSlotIdx);
				// Register new event after everything is set up
				selectedSlotIdxBinding.DataChanged += SelectedSlotIdxBinding_DataChanged;
			}

		}

		private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
		{
			if (!selectedConstructionSpotBinding.IsBound)
			{
				return;
			}

			// When leaving Diorama/ConstructionSpot from build mode, the build is saved first so
			// the reload below sees the latest bricks.
			if (StateManager.IsSet("ConstructionSpot", "BuildMode", stateManager) && transition == LayerStateTransition.FromSpecificToAnyBut(new LayerState("Diorama", "ConstructionSpot")))
			{
				// Re-enter to load (ex) after completing the bridge.
				SaveCurrentConstruction();
				constructionsHandler.LoadSavegameIntoSpot(selectedConstructionSpotBinding.Data, selectedSlotIdxBinding.Data.ToString(), ConstructionsProfile.ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_Null, false, true); // done explicitly
			}
			else if (transition == LayerStateTransition.FromSpecificToAnyBut(new LayerState("Diorama", "ConstructionSpot")))
			{

				constructionsHandler.LoadSavegameIntoSpot(selectedConstructionSpotBinding.Data, selectedSlotIdxBinding.Data.ToString(), ConstructionsProfile.ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_Null, false, true); // done explicitly
			}
			else if (transition == LayerStateTransition.FromAnyToSpecific(new LayerState("Diorama", "ConstructionSpot")))
			{
				// Entering ConstructionSpot loads only the slot's saved build. Leaving it also
				// falls back to the last finished build.
				constructionsHandler.LoadSavegameIntoSpot(selectedConstructionSpotBinding.Data, selectedSlotIdxBinding.Data.ToString(), ConstructionsProfile.ConstructionLoadOrder.SlotSaved, false, true); // done explicitly
			}

			// we are in a stable state now. We are in the diorama and the spring glider has just finished its animation for example
			if (!StateManager.IsSet("Diorama", "ConstructionSpot", stateManager))
			{
				return;
			}

			// same for the soft bricks
			if (!autoSaveSelectedSpotTransitions.Contains(transition))
			{
				return;
			}

			// we are still inside the diorama, but we are also in a very stable construction state
			SaveCurrentConstruction();
		}

		/// <summary>
		/// Needs to be called after everything else is done. This is not part of consteuction finished to take pressure off the OnConstructionFinished event system.
		/// </summary>
		public void UpdateCurrentConstructionSpotConstructionFinished()
		{
			if (!selectedConstructionSpotBinding.IsBound)
			{
				return;
			}
			// The finished flag is set on the spot before the BuildOnly check, so BuildOnly spots
			// are marked too, but nothing is written to the savegame for them.
			selectedConstructionSpotBinding.Data.ConstructionFinishedBinding.SetImmediate(true);
			if (selectedConstructionSpotBinding.Data.SpotType == ConstructionSpot.ConstructionSpotType.BuildOnly)
			{
				return; // nothing to finish here, build only spots are always finished as soon as bricks are put inside of them inside BuildOnly zones
			}

			constructionsHandler.SetSavegameFinishedState(selectedConstructionSpotBinding.Data, selectedSlotIdxBinding.Data.ToString());
		}

		/// <summary>
		/// This does not create a finished flag in the serialized construction spot. Use SetSavegameFinishedState for a complete finish state save.
		/// </summary>
		public void SaveCurrentConstruction()
		{
			// With no selected spot this does nothing. The slot key is the selected slot index as
			// a decimal string.
			ConstructionSpot spot = selectedConstructionSpotBinding.Data;
			if (spot == null) return;
			// used to store the complete construction of a spot inside of the current slotidx settings
			constructionsHandler.SaveCurrentBridgeIntoSlot(spot, selectedSlotIdxBinding.Data.ToString());
		}

		/// <summary>
		/// Changes inside of the configuration (or call from another handler).
		/// </summary>
		/// <param name="before"></param>
		/// <param name="after"></param>
		private void SelectedSlotIdxBinding_DataChanged(int before, int after)
		{
			if (!selectedConstructionSpotBinding.IsBound)
			{
				return;
			}
			// A change to the same index does not reload, so the spot keeps its unsaved bricks.
			if (before == after)
			{
				return; // nothing changed here
			}

			// The slot name here comes from Config_Lego, not from the index's ToString as in the
			// other loads.
			string savegameName = Config_Lego.GetConstructionSpotSaveSlotName(after);
			constructionsHandler.LoadSavegameIntoSpot(selectedConstructionSpotBinding.Data, savegameName, ConstructionsProfile.ConstructionLoadOrder.SlotSaved, true, true);
		}
	}
}
