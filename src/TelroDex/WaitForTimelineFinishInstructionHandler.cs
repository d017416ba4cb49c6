/*
 * An instruction handler that finds a PlayableDirector by name and reports Success once it is not
 * playing. The first parameter names the director. An optional second parameter names a
 * PointOfInterest, and the director must then lie under that point's transform. If the director or
 * point is not found, it logs an error and returns without setting a result.
 */
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using UnityEngine.Playables;

namespace TelroDex
{
	public class WaitForTimelineFinishInstructionHandler : AInstructionHandler
	{
		[SerializeField]
		private string selectedPointOfInterestBindingName = "SelectedPointOfInterest";

		[Injected]
		private IBinding<PointOfInterest> selectedPointOfInterestBinding;

		protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
		{
			string playableDirectorName = instruction.parameters[0];
			PlayableDirector playableDirector = null;
			string poiName = null;
			if ((instruction.parameters.Length >= 2) && (!string.IsNullOrWhiteSpace(poiName = instruction.parameters[1])))
			{
					PointOfInterest poi = null;
				// This name first tries the injected selected-point binding and falls back to a
				// registry lookup by name.
				if (poiName == "SelectedPointOfInterest")
				{
					if (selectedPointOfInterestBinding.IsNull())
						selectedPointOfInterestBinding = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestBindingName);
					poi = selectedPointOfInterestBinding?.Data;
				}
				if (poi == null) poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);

				if (poi == null)
				{
					Debug.LogError("Could not find PointOfInterest with name " + poiName, this);
					return;
				}

				playableDirector = Registry<PlayableDirector>.Elements.FirstOrDefault(p => ((p.name == playableDirectorName) && (p.transform.IsChildOf(poi.transform))));
			}
			else
			{
				playableDirector = Registry<PlayableDirector>.Elements.FirstOrDefault(p => p.name == playableDirectorName);
			}

			if (playableDirector == null)
			{
				Debug.LogError("Could not find PlayableDirector with name " + playableDirectorName, this);
				return;
			}

			// A director that is not playing counts as finished at once. Otherwise, the stopped
			// event sets the flag.
			bool stopped = playableDirector.state != PlayState.Playing;
			void OnStopped(PlayableDirector director)
			{
				stopped = true;
			}				

			try
			{
				playableDirector.stopped += OnStopped;

				// Polls once per Task.Yield resumption until the director stops or the request is
				// cancelled. Cancellation leaves no result, and the finally removes the handler
				// either way.
				while (request.CancellationToken.IsCancellationRequested == false)
				{
					if (stopped)
					{
						request.Result = CallResult.Success;
						return;
					}

					await System.Threading.Tasks.Task.Yield();
				}
			}
			finally
			{
				playableDirector.stopped -= OnStopped;
			}
		}
	}
}
