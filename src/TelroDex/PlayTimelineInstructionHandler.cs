/*
 * Plays a PlayableDirector through ResettingPlayableDirector. When waitForTimelineFinish is set,
 * it keeps the request open until the director stops or the request is cancelled. The director is
 * located by name and optionally under a PointOfInterest, as in the other timeline handlers. Among
 * several matches, the one in the scene named by the loaded-scene binding wins. Parameter 1 equal
 * to true, ignoring case, is passed on to Play. Execute is async void, so the caller learns the
 * outcome only through request.Result, which the outer finally sets to Failure if nothing else set
 * it.
 */
using UnityEngine;
using UnityEngine.Playables;
using System;
using System.Threading;
using System.Linq;
using ZALVETIA.Essentials;
using System.Threading.Tasks;
using ZALVETIA.InstructionMachine;

namespace TelroDex {
	public class PlayTimelineInstructionHandler : AInstructionHandler {
		[SerializeField]
		private bool waitForTimelineFinish = true;
		[InjectedAttribute]
		private IBinding<PointOfInterest> selectedPointOfInterestBinding = default;
		[SerializeField]
		private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";
		[InjectedAttribute]
		private IBinding<string> loadedSceneNameBinding = default;
		[SerializeField]
		private string loadedSceneNameBindingName;
		protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context) {
			try {
				if (this.loadedSceneNameBinding.IsNull()) {
					Injection.Get(out this.loadedSceneNameBinding, this, this.loadedSceneNameBindingName, false);
				}

				string playableDirectorName = instruction.parameters[0];

				PlayableDirector director = default;

				string poiName = default;
				if (instruction.parameters.Length >= 3 && !string.IsNullOrWhiteSpace(poiName = instruction.parameters[2])) {
					PointOfInterest poi = default;
					if (poiName == "SelectedPointOfInterest") {
						if (this.selectedPointOfInterestBinding.IsNull()) {
							this.selectedPointOfInterestBinding = Injection.Get<IBinding<PointOfInterest>>(this, this.selectedPointOfInterestBindingName, false);
						}
						poi = this.selectedPointOfInterestBinding?.Data;
					}

					if (poi == null) {
						poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
					}

					if (poi == null) {
						Debug.LogError($"Could not find PointOfInterest with name {poiName}", this);
						return;
					}

					var candidates = Registry<PlayableDirector>.Elements
						.Where(p => p.name == playableDirectorName && p.transform.IsChildOf(poi.transform));
					// candidates is a lazy query, so it runs again here. With no match in the
					// loaded scene, the first name match is used.
					director = candidates.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.scene.IsValid() && x.gameObject.scene.name == this.loadedSceneNameBinding.Data);
					if (director == null) director = candidates.FirstOrDefault();
				} else {
					var candidates = Registry<PlayableDirector>.Elements.Where(p => p.name == playableDirectorName);
					director = candidates.FirstOrDefault(x => x != null && x.gameObject != null && x.gameObject.scene.IsValid() && x.gameObject.scene.name == this.loadedSceneNameBinding.Data);
					if (director == null) director = candidates.FirstOrDefault();
				}

				if (director == null) {
					Debug.LogError($"Could not find PlayableDirector with name {playableDirectorName}", this);
					return;
				}

				var resettingPlayableDirector = new ResettingPlayableDirector();

				if (!this.waitForTimelineFinish) {
					resettingPlayableDirector.Play(director, director.playableAsset, instruction.parameters.Length > 1 && instruction.parameters[1].ToLower() == "true");
					request.Result = CallResult.Success;
					return;
				}

				var stopped = false;
				// Saved so the Stopped handler can restore the update mode that GameTime replaces
				// while waiting.
				var previousUpdateMode = director.timeUpdateMode;

				void Stopped(PlayableDirector director) {
					director.timeUpdateMode = previousUpdateMode;
					stopped = true;
				}
				director.timeUpdateMode = DirectorUpdateMode.GameTime;
				// Subscribed before Play, so a stop that happens once playback has begun is seen.
				director.stopped += Stopped;
				resettingPlayableDirector.Play(director, director.playableAsset, instruction.parameters.Length > 1 && instruction.parameters[1].ToLower() == "true");
				
				// Runs on cancellation. It stops the director and marks the result Success, so a
				// cancelled wait is not reported as Failure.
				void StopTimeline() {
					if (director != null) {
						director.Stop();
					}
					request.Result = CallResult.Success;
				}
				CancellationTokenRegistration cancellationTokenRegistration = request.CancellationToken.Register(StopTimeline);

				try {
					// Polls the flag set by Stopped and yields between checks. The loop ends on a
					// stop or a cancellation.
					while (!request.CancellationToken.IsCancellationRequested) {
						if (stopped) {
							request.Result = CallResult.Success;
							return;
						}
						await System.Threading.Tasks.Task.Yield();
					}
				} finally {
					// Unsubscribing here keeps a later stop of this director from touching this
					// finished request.
					cancellationTokenRegistration.Dispose();
					director.stopped -= Stopped;
				}
				
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
