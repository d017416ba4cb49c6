/*
 * Pauses a PlayableDirector found by name, as one instruction step. Parameter 0 is the director
 * name. A non-blank parameter 2 names a PointOfInterest, and then only directors under that
 * point's transform are searched. Any early return or exception leaves the result Undefined, which
 * the finally block turns into Failure.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Threading;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex {
	public class PauseTimelineInstructionHandler : AInstructionHandler {
		[InjectedAttribute]
		private IBinding<PointOfInterest> selectedPointOfInterestBinding = default;
		[SerializeField]
		private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context) {
			try {
				string playableDirectorName = instruction.parameters[0];

				PlayableDirector director = default;

				string poiName = default;
				if (instruction.parameters.Length >= 3 && !string.IsNullOrWhiteSpace(poiName = instruction.parameters[2])) {
					PointOfInterest poi = default;
					// The keyword reads the bound selection. If that gives null, the keyword is
					// still tried below as a literal registry name.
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

					// IsChildOf is also true for the point's own transform, so a director on the
					// point itself matches.
					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName && p.transform.IsChildOf(poi.transform));
				} else {
					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName);
				}

				if (director == null) {
					Debug.LogError($"Could not find PlayableDirector with name {playableDirectorName}", this);
					return;
				}

				director.Pause();

				request.Result = CallResult.Success;
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
