/*
 * Shows the first parameter as text at a point of interest through WorldUIHandler.AddSpeakingPoi.
 * The point is found by the name in parameter 1 among the registered points, or else taken from
 * the selected-point binding. An optional parameter 2 names a transform under that point to anchor
 * the text. WorldUIHandler comes from AwakeEx, so Execute depends on that setup having finished. A
 * missing or unbound binding returns early, and the finally block maps that to ERROR.
 */
using System.Collections;
using System.Linq;
using TelroDex;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class WorldUITextInstructionHandler_Add : AInstructionHandler
    {
        [Injected] WorldUIHandler worldUIHandler;

        [Injected] IBinding<PointOfInterest> selectedPointOfInterest;
        [SerializeField] string selectedPointOfInterestName;

        protected override IEnumerable AwakeEx()
        {
            // WaitAll lets the base initialization and the service lookup complete together before
            // the handler is ready.
            return WaitAll(base.AwakeEx(),
                GetService(out worldUIHandler));
        }

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                var textToShow = instruction.parameters[0];

                PointOfInterest poi = null;
                Transform transform = null;
                
                // PointOfInterest:
                if (instruction.parameters.Length > 1)
                {
                    // The first registered point whose Name matches is used. No match leaves poi
                    // null and falls through to the binding.
                    poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == instruction.parameters[1]);
                }

                if (poi == null)
                {
                    // The binding is fetched again on each fallback, by the serialized name,
                    // rather than kept from an earlier call.
                    selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, selectedPointOfInterestName, true);

                    if (selectedPointOfInterest == null)
                    {
                        Debug.LogError($"Could not find PointOfInterest with Name {selectedPointOfInterestName}", this);
                        return;
                    }

                    // An unbound binding means there is no selected point, so the instruction ends
                    // with ERROR.
                    if (!selectedPointOfInterest.IsBound)
                    {
                        Debug.LogError($"Found SelectedPointOfInterestBinding with InjectName {selectedPointOfInterestName} but no data is bound", this);
                        return;
                    }

                    poi = selectedPointOfInterest.Data;
                }
                
                // Transform from PointOfInterest:
                transform = poi!.transform;
                
                // Transform data:
                if (instruction.parameters.Length > 2)
                {
                    // With a third parameter, the anchor becomes the transform found under the
                    // point by that name instead of the point's own transform.
                    transform = poi!.transform.Find(instruction.parameters[2], true);
                }
                
                // By this point poi has come either from the registry or from the bound data.
                worldUIHandler.AddSpeakingPoi(poi!,textToShow,  transform);
                request.Result = CallResult.SUCCESS;
            }
            finally
            {
                // Any early return or exception above leaves NONE, which becomes ERROR here.
                if (request.Result == CallResult.NONE)
                {
                    request.Result = CallResult.ERROR;
                }
            }
        }
    }
}
