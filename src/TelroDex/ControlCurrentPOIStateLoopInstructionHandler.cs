/*
 * Pauses or resumes the state timeline of a point of interest named by an instruction. The name
 * comes from the first parameter, or from a serialized default when that parameter is blank. It is
 * looked up in the registry first, then through injection. The second parameter picks the action
 * on the PointOfInterestStateTimelinePlayer below it.
 */
namespace TelroDex
{
    using ZALVETIA.Essentials;
    using ZALVETIA.InstructionMachine;
    using System.Linq;
    using UnityEngine;

    public class ControlCurrentPOIStateLoopInstructionHandler : AInstructionHandler
    {
        [SerializeField]
        private string currentSelectedPoiName = "SelectedPointOfInterest";

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                // Both the name and the control word are read by index below, so fewer than two
                // parameters would index out of range.
                if (instruction.parameters.Length < 2)
                {
                    CSDebug.LogError("Could not control current POI state loop, because there where insufficient parameters provided, see summary!");
                    return;
                }

                var poiName = instruction.parameters[0];

                if (string.IsNullOrWhiteSpace(poiName))
                {
                    poiName = currentSelectedPoiName;
                }

                var poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (poi == null)
                {
                    poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data; //just to make it more robust!
                }
                if (poi == null)
                {
                    CSDebug.LogError($"Could not find poi with Name {poiName}");
                    return;
                }

                // Lowercased so that "Pause" and "PAUSE" also match the case labels.
                var control = instruction.parameters[1].ToLower();

                // The true argument includes inactive children, so a player on a disabled child
                // object is still found.
                var timelinePlayer = poi.GetComponentInChildren<PointOfInterestStateTimelinePlayer>(true);
                if(timelinePlayer == null)
                {
                    CSDebug.LogError($"Poi with name {poiName} has no assigned loops for states.");
                    return;
                }

                switch (control)
                {
                    case "pause":
                        timelinePlayer.PauseCurrentPlayableDirector();
                        break;
                    case "resume":
                        timelinePlayer.PlayOrResumeCurrentPlayableDirector();
                        break;
                    default:
                        CSDebug.LogError($"Unrecognized control type {control}");
                        break;
                }

                request.Result = CallResult.Success;
            }
            finally
            {
                // Any path that left the result unset, whether an early return or a thrown
                // exception, is reported as Abort, so the caller never sees None.
                if (request.Result == CallResult.None)
                {
                    request.Result = CallResult.Abort;
                }
            }
        }
    }
}
