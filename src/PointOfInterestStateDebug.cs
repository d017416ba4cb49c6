/*
 * Cheat-menu panel that lists every PointOfInterestState in the scene, inactive ones included, as
 * filterable foldouts. It can teleport the selected minifigure to a POI and force a POI into a
 * chosen reward state. Private members of PointOfInterestState are reached through reflection
 * handles cached in static fields on the first draw. Changing a state grants or removes reward
 * thresholds and then makes each active POI re-run UpdateState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;
using UnityEngine.AI;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

public class PointOfInterestStateDebug : ZALVETIA.Essentials.InitializationBehaviour
{
	private static FieldInfo PointOfInterestRewardConfigMappingField;
	private static MethodInfo PointOfInterestUpdateStateMethod;
	private bool initialized;

	private List<TelroDex.PointOfInterestState> poiStates;
	private TelroDex.PointOfInterestState selectedPoiState;

	[Injected] private TelroDex.SelectedMinifigureBinding selectedMinifigureBinding;
	[UnityEngine.SerializeField] private string selectedMinifigureBindingName = null;

	private string filter;

	protected override IEnumerable AwakeEx()
	{
		return InitializationBehaviour.WaitAll(base.AwakeEx(),
			GetService(out selectedMinifigureBinding, selectedMinifigureBindingName));
	}

	/// <summary>
	/// Runs once per instance, on the first GUI draw. The POI list is a name-sorted snapshot taken
	/// at that moment, so POIs created later are not listed.
	/// </summary>
	private void Initialize()
	{
		if (initialized)
			return;
		initialized = true;

		if (PointOfInterestRewardConfigMappingField == null)
		{
			PointOfInterestRewardConfigMappingField =
				ReflectionExtensions.GetField(typeof(TelroDex.PointOfInterestState), "rewardStateMapping", false).field;
		}

		if (PointOfInterestUpdateStateMethod == null)
		{
			PointOfInterestUpdateStateMethod = ReflectionExtensions.GetMethod(typeof(TelroDex.PointOfInterestState), "UpdateState", false).method;
		}

		poiStates = FindObjectsOfType<TelroDex.PointOfInterestState>(true).OrderBy(x => x.name).ToList();
	}

	[CheatGuiCustomContent]
	private Cursor DrawGUI(Cursor cursor, bool isRenderPass)
	{
		Initialize();

		// The filter is lowercased and compared with lowercased names, so matching ignores case.
		// An empty or whitespace filter shows all entries.
		filter = CheatGui.InputField(ref cursor, isRenderPass, filter, "")?.ToLowerInvariant();
		foreach (var poiState in poiStates)
		{
			if (!string.IsNullOrWhiteSpace(filter))
			{
				if (!poiState.name.ToLowerInvariant().Contains(filter))
				{
					continue;
				}
			}

			var current = selectedPoiState == poiState;
			bool preValue = current;
			GUI.enabled = poiState.isActiveAndEnabled;
			current = CheatGui.Foldout(ref cursor, isRenderPass, current, poiState.name);
			GUI.enabled = true;
			try
			{
				// A disabled POI is drawn greyed out but never expands, and it loses the selection
				// if it held it.
				if (!poiState.isActiveAndEnabled)
				{
					if (selectedPoiState == poiState)
						selectedPoiState = null;
					continue;
				}

				// Only a toggle changes selectedPoiState, so opening one foldout closes the
				// previously open one on the next draw.
				if (current != preValue)
				{
					if (current)
						selectedPoiState = poiState;
					else
						selectedPoiState = null;
				}

				if (current)
				{
					cursor.Indent(20);
					if (CheatGui.Button(ref cursor, isRenderPass, "Teleport to POI"))
					{
						TeleportPlayerToPoi(poiState.gameObject);
						CheatGui.instance.enabled = false;
					}

					var configs =
						(List<TelroDex.PointOfInterestState.POIRewardStateMapping>) PointOfInterestRewardConfigMappingField
							.GetValue(poiState);
					var stateNames = configs.Select(x => x.State);
					var currentConfig = poiState.CurrentStateConfig;
					// selectedIndex is passed by ref, and the entry it holds when RadioGroup
					// returns true is the state that gets applied.
					int selectedIndex = configs.IndexOf(currentConfig);
					if (CheatGui.RadioGroup(ref cursor, isRenderPass, stateNames, ref selectedIndex, ""))
					{
						SetPOIToState(poiState, configs[selectedIndex], configs);
					}

					cursor.Indent(-20);
				}
			}
			finally
			{
				// Spacing is added in finally, so skipped and collapsed entries still advance the
				// cursor.
				cursor.Space(11);
			}
		}

		return cursor;
	}

	private void SetPOIToState(TelroDex.PointOfInterestState poi, TelroDex.PointOfInterestState.POIRewardStateMapping setToState, List<TelroDex.PointOfInterestState.POIRewardStateMapping> states)
	{
		// Grants the reward threshold of every mapping up to and including the target, and deletes
		// the thresholds of mappings after it. For example, with mappings A, B, C and target B, A
		// and B are rewarded and C is deleted.
		bool afterTarget = false;
		for (int i = 0; i < states.Count; i++)
		{
			TelroDex.PointOfInterestState.POIRewardStateMapping state = states[i];

			if (!afterTarget)
			{
				TelroDex.Unlockables.RewardProfile.instance.Reward(state.RewardThreshold);
			}

			if (setToState == state)
			{
				afterTarget = true;
				continue;
			}

			if (afterTarget)
			{
				TelroDex.Unlockables.RewardProfile.instance.DEBUGONLY_DeleteRewared(state.RewardThreshold);
			}
		}

		UpdateAllPois();
	}

	private void UpdateAllPois()
	{
		foreach (var poi in poiStates)
		{
			if (poi.isActiveAndEnabled)
				PointOfInterestUpdateStateMethod.Invoke(poi, null);
		}
	}

	private void TeleportPlayerToPoi(GameObject poiStateObject)
	{
		var minifigure = selectedMinifigureBinding.Data.gameObject;
		NavMeshAgent minifigureNavMeshAgent = minifigure.GetComponent<NavMeshAgent>();
		AFrictionCharacterController frictionController = minifigure.GetComponent<AFrictionCharacterController>();

		(minifigure.GetComponent<NavMeshAgent>()).enabled = false;
		(minifigure.GetComponent<AFrictionCharacterController>()).enabled = false;

		// Both movement components stay disabled while the transform is moved. The finally block
		// re-enables them even if the move throws.
		try
		{
			Vector3 target = poiStateObject.transform.position;
			// For a construction spot, the first active descendant named
			// ConstructionSpotTerminal_Default is used instead of the POI's own position.
			if (poiStateObject.gameObject.GetComponent<TelroDex.ConstructionSpot>())
			{
				var spots = poiStateObject.transform.FindAll("ConstructionSpotTerminal_Default", true);

				foreach (var spot in spots)
				{
					if (spot != null && spot.gameObject.activeInHierarchy)
					{
						target = spot.transform.position;
						break;
					}
				}
			}

			minifigure.transform.position = target;
		}
		finally
		{
			(minifigureNavMeshAgent).enabled = true;
			(frictionController).enabled = true;
		}
	}
}
