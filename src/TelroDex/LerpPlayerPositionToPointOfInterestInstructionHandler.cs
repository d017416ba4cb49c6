/*
 * Moves the selected minifigure to a named child slot of a point of interest, either instantly or
 * at a constant speed over a given number of seconds. Execute is async void, so it returns to its
 * caller at the first await and sets request.Result later, when the figure arrives or the loop
 * ends. Parameters are the point of interest name, the slot child name and the duration.
 */
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace TelroDex
{
    public class LerpPlayerPositionToPointOfInterestInstructionHandler: AInstructionHandler
    {
        [SerializeField]
        private string selectedMinifigureBindingName;

        [Injected]
        private SelectedMinifigureBinding selectedMinifigureBinding;

        private MinifigureAnimatorUpdater Minifigure => selectedMinifigureBinding.Data;

        protected override async void Execute(Instruction instruction,
                                              InstructionMachine.Request_Instruction request,
                                              InstructionMachine.ExecutionContext context)
        {
            try
            {
                // The binding is injected lazily by selectedMinifigureBindingName on first use,
                // while it is still null.
                if (selectedMinifigureBinding.IsNull())
                {
                    Injection.Get(out selectedMinifigureBinding, this, selectedMinifigureBindingName);
                }

                string poiName = instruction.parameters[0];
                var poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);
                if (poi == null)
                {
                    // When no registered point of interest has that name, the same name is tried
                    // as a binding injection name.
                    poi = Injection.Get<IBinding<PointOfInterest>>(this, poiName)?.Data;
                }
                
                if (poi == null)
                {
                    Debug.LogError("Could not find PointOfInterest with InjectName " + poiName, this);
                    return;
                }
                
                Transform slot = poi.transform.Find(instruction.parameters[1], true);

                // Parsed with invariant culture, so "1.5" reads as one and a half seconds whatever
                // the device locale.
                float lerpTime = float.Parse(instruction.parameters[2], NumberFormatInfo.InvariantInfo);
                if (lerpTime == 0)
                {
                    Minifigure.transform.position = slot.position;
                    request.Result                = CallResult.Ok;
                }
                else
                {
                    float distance = Vector3.Distance(Minifigure.transform.position, slot.position);
                    // Speed is fixed from the starting distance: 6 units over 2 seconds gives 3
                    // units per second, about 0.05 per frame at 60 frames per second.
                    float speed    = distance / lerpTime;

                    Vector3 currentPosition = Minifigure.transform.position;
                    while (!request.CancellationToken.IsCancellationRequested)
                    {
                        currentPosition = Vector3.MoveTowards(currentPosition, slot.position, speed * Time.deltaTime);
                        Minifigure.transform.position = currentPosition;

                        if (Vector3.Distance(currentPosition, slot.position) < 0.1f)
                        {
                            request.Result = CallResult.Ok;
                            break;
                        }

                        await Task.Yield();
                    }
                }
            }
            finally
            {
                // Runs after the loop, so a cancelled move still at NotHandled ends as Failed.
                if (request.Result == CallResult.NotHandled)
                {
                    request.Result = CallResult.Failed;
                }
            }
        }
    }
}
