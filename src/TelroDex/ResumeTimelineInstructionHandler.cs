/*
 * Resumes a paused PlayableDirector found by name, as one instruction step. Parameter 0 names the
 * director. A non-blank parameter 2 names a PointOfInterest and limits the search to directors
 * under its transform; the keyword SelectedPointOfInterest reads the bound selection first. A
 * missing point or director is logged, and the finally block then turns the still Undefined result
 * into Failure.
 */
using UnityEngine;
using UnityEngine.Playables;
using System.Threading;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;

namespace TelroDex {
	public class ResumeTimelineInstructionHandler : AInstructionHandler {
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
					if (poiName == "SelectedPointOfInterest") {
						if (selectedPointOfInterestBinding.IsNull()) {
							// Resolved through Injection by the serialized binding name on first
							// need, then cached in the field for later calls.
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

					// Takes the first registered director with that name whose transform is the
					// point's own or lies beneath it.
					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName && p.transform.IsChildOf(poi.transform));
				} else {
					director = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName);
				}

				if (director == null) {
					Debug.LogError($"Could not find PlayableDirector with name {playableDirectorName}", this);
					return;
				}

				director.Resume();

				request.Result = CallResult.Success;
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
