	/*
	 * Turns layer state changes of a named StateManager into tutorial instruction events: entering
	 * BuildMode fires BuildingStarted, and entering SimulateMode fires SimulationStarted. The
	 * manager is resolved in AwakeEx, the listener is added on enable, and it is removed on
	 * disable.
	 */
	using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.InstructionMachine;
using static ZALVETIA.Essentials.States.StateManager;
using UnityEngine;
using static ZALVETIA.Essentials.ExtensionMethods;
using static ZALVETIA.InstructionMachine.InstructionMachine;

namespace TelroDex
{
	public class LevelStateTutorialEventsFirer : InitializationBehaviour
	{
		[SerializeField]
		private string stateManagerName;

		[Injected]
		private StateManager stateManager;

		protected override IEnumerable AwakeEx()
		{
			yield return WaitAll(base.AwakeEx(), GetService(out stateManager, stateManagerName));
		}

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			// Listens only for changes on the ConstructionSpot layer.
			AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield(), stateManager);
		}

		protected override void OnDisableEx()
		{
			base.OnDisableEx();
			RemoveListener(StateManager_LayerStateChanged);
		}

		private void StateManager_LayerStateChanged(StateManager stateManager, LayerStateTransition transition)
		{
			// Any other target state is ignored.
			switch (transition.StateTo)
			{
				case "BuildMode":	FireInstructionEvent("BuildingStarted"); break;
				case "SimulateMode":	FireInstructionEvent("SimulationStarted"); break;
			}
		}
	}
}
