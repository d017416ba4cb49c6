/*
 * Stops a named PlayableDirector and can rewind the objects it drives to the timeline start.
 * Unlike the other timeline handlers, the optional PointOfInterest is parameter 1 and parameter 2
 * is the rewind flag, which is true when it reads true ignoring case. The director lookup and the
 * Failure fallback in finally follow the same pattern as pausing and resuming.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;
using System.Threading;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex {

	public class StopTimelineInstructionHandler : AInstructionHandler {
		[InjectedAttribute]
		private IBinding<PointOfInterest> selectedPointOfInterestBinding = default;
		[SerializeField]
		private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context) {
			try {
				string playableDirectorName = instruction.parameters[0];

				PlayableDirector director = default;

				string poiName = default;
				// The length check lets a one-parameter instruction search all directors by name
				// alone.
				if (instruction.parameters.Length >= 2 && !string.IsNullOrWhiteSpace(poiName = instruction.parameters[1])) {
					PointOfInterest poi = default;
					if (poiName == "SelectedPointOfInterest") {
						if (selectedPointOfInterestBinding.IsNull()) {
							selectedPointOfInterestBinding = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName, false);
						}
						poi = selectedPointOfInterestBinding?.Data;
					}

					if (poi == null) {
						poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
					}

					if (poi == null) {
						Debug.LogError($"Could not find PointOfInterest with name {poiName}", this);
						return;
					}

					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName && p.transform.IsChildOf(poi.transform));
				} else {
					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName);
				}

				if (director == null) {
					Debug.LogError($"Could not find PlayableDirector with name {playableDirectorName}", this);
					return;
				}

				// A missing flag or any other text means no rewind.
				var rewindToStart = instruction.parameters.Length > 2 && instruction.parameters[2].ToLower() == "true";

				director.Stop();

				// After Stop, the graph is rebuilt at time 0 and evaluated once so the bound
				// objects show their start state. That rebuilt graph is then destroyed again.
				if (rewindToStart) {
					director.time = 0;
					director.RebuildGraph();
					director.playableGraph.Evaluate();
					director.playableGraph.Destroy();
				}

				request.Result = CallResult.Success;
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
