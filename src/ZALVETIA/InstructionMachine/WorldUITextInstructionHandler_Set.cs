/*
 * Sets the text of a point of interest through WorldUIHandler.SetSpeakingPoi. The text comes from
 * parameter 0, the point from the registry by the name in parameter 1, or else from the
 * selected-point binding. The anchor is the point's transform, or a transform under it named by
 * parameter 2. Early returns and exceptions leave NONE, which the finally block reports as ERROR.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class WorldUITextInstructionHandler_Set : AInstructionHandler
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
                // The first parameter is required, because an empty parameters array throws here
                // and ends with ERROR.
                var textToShow = instruction.parameters[0];

                PointOfInterest poi = null;
                Transform transform = null;
                
                // PointOfInterest:
                if (instruction.parameters.Length > 1)
                {
                    // The first registered point whose Name matches is used. No match, or no
                    // parameter 1, falls through to the binding.
                    poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == instruction.parameters[1]);
                }

                if (poi == null)
                {
                    // The binding is looked up again on each fallback, by the serialized name.
                    selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestName, true);
                    if (selectedPointOfInterest == null)
                    {
                        Debug.LogError($"Could not find PointOfInterest with Name {selectedPointOfInterestName}", this);
                        return;
                    }

                    // An unbound binding has no selected point to use, so the instruction ends
                    // with ERROR.
                    if (!selectedPointOfInterest.IsBound)
                    {
                        Debug.LogError($"Found SelectedPointOfInterestBinding with InjectName {selectedPointOfInterestName} but no data is bound", this);
                        return;
                    }

                    poi = selectedPointOfInterest.Data;
                }
                
                // Transform from PointOfInterest:
                transform = poi.transform;

                // Transform data:
                if (instruction.parameters.Length > 2)
                {
                    // The lookup under the point uses the name in parameter 2.
                    transform = poi.transform.Find(instruction.parameters[2], true);
                }
                
                // Success is set only after the handler call returns, so an exception there leaves
                // NONE.
                worldUIHandler.SetSpeakingPoi(poi, textToShow, transform);
                request.Result = CallResult.SUCCESS;
            }
            finally
            {
                // NONE here means a failure above, and it is reported as ERROR.
                if (request.Result == CallResult.NONE)
                {
                    request.Result = CallResult.ERROR;
                }
            }
        }
    }
}
