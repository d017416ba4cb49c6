/*
 * Removes the world UI text of one point of interest through WorldUIHandler.RemoveSpeakingPoi. The
 * point is found by name in the registry, with the configured selected-point name as the default.
 * If that fails, the point comes from the selected-point binding. Failures log and return with
 * NONE, which the finally block turns into ERROR.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class WorldUITextInstructionHandler_Remove : AInstructionHandler
    {
        [Injected] WorldUIHandler worldUIHandler;

        [Injected] IBinding<PointOfInterest> selectedPointOfInterest;
        [SerializeField] string selectedPointOfInterestName;

        protected override IEnumerable AwakeEx()
        {
            return WaitAll(base.AwakeEx(),
                GetService(out worldUIHandler));
        }

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                // A null parameters array gives null here instead of an index exception.
                string poiName = instruction.parameters?[0];
                if (string.IsNullOrWhiteSpace(poiName))
                {
                    // A blank first parameter searches the registry for the configured name
                    // itself.
                    poiName = selectedPointOfInterestName;
                }

                // The first registered point with that Name is used, or null if none has it.
                PointOfInterest poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);

                if (poi == null)
                {
                    // The binding is resolved again on every fallback, by the serialized name.
                    selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestName, true);
                    if (selectedPointOfInterest == null)
                    {
                        Debug.LogError($"Could not find PointOfInterest with Name {selectedPointOfInterestName}", this);
                        return;
                    }

                    if (!selectedPointOfInterest.IsBound)
                    {
                        Debug.LogError($"Found SelectedPointOfInterestBinding with InjectName {selectedPointOfInterestName} but no data is bound", this);
                        return;
                    }

                    poi = selectedPointOfInterest.Data;
                }

                // The binding can be bound yet hold null data, so the result is checked once more.
                if (poi == null)
                {
                    Debug.LogError($"Could not find PointOfInterest with Name {poiName}", this);
                    return;
                }

                // Success is reported only after the removal call returns.
                worldUIHandler.RemoveSpeakingPoi(poi);
                request.Result = CallResult.SUCCESS;
            }
            finally
            {
                if (request.Result == CallResult.NONE)
                {
                    request.Result = CallResult.ERROR;
                }
            }
        }
    }
}
