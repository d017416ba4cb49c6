using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.InstructionMachine;

namespace TelroDex
{
    /// <summary>
    /// This handler is waiting for the intersection of the current construction and a given mask to have the same number as the number of bricks in the mask.
    /// the current construction can contain more parts than the mask though.
    /// </summary>
    public class WaitForMatchIntersectionEqualsMaskInstructionHandler : AInstructionHandler
    {
        [InjectedAttribute]
        private IBinding<ConstructionSpot> selectedConstructionSpotBinding;
        [SerializeField]
        private string selectedConstructionSpotBindingName;
        [InjectedAttribute]
        private ConstructionChangedEventHandler constructionChangedHandler;

        protected override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                if (selectedConstructionSpotBinding.IsNull())
                {
                    Injection.Get(out selectedConstructionSpotBinding, this, selectedConstructionSpotBindingName);
                    Injection.Get(out constructionChangedHandler, this);
                }

                ConstructionSpot constructionSpot = selectedConstructionSpotBinding.Data;
                if (constructionSpot == null)
                {
                    Debug.LogError("No construction spot selected!", this);
                    return;
                }

                string constructionMaskName = instruction.parameters[0];
                SerializedConstruction maskConstruction = constructionSpot.ConstructionSpotConstructions.GetConstruction(constructionMaskName);
                if (maskConstruction == null)
                {
                    Debug.LogError($"Could not find ConstructionMask \"{constructionMaskName}\" in spot \"{constructionSpot.name}\"", this);
                    return;
                }
                // The bricks are taken here and again on each check, so bricks added later are
                // part of the comparison.
                var currentConstructionBricks = constructionSpot.GetSerializableBricks();
                // listen to all construction changes in the spot
                void OnAfterConstructionChanged(ConstructionSpot spot)
                {
                    // Checks are skipped while anything other than mouse-over-UI holds the
                    // manipulation lock, such as a brick being dragged.
                    if (ElementManipulationLock.LockedBy.Any(x => !(x is MouseOverUIManipulator)))
                        return;

                    currentConstructionBricks = constructionSpot.GetSerializableBricks();
                    // Extra bricks in the construction are allowed; only every mask brick needing
                    // a match counts.
                    if (ConstructionMatcher.GetIntersectingBricksCount(currentConstructionBricks, maskConstruction.Bricks) == maskConstruction.Bricks.Count)
                    {
                        constructionChangedHandler.AfterBrickGraphUpdated -= OnAfterConstructionChanged;
                        // Setting the result is expected to complete the request; the loop below
                        // then waits for cancellation.
                        request.Result = CallResult.Ok;
                    }
                }

                try
                {
                    constructionChangedHandler.AfterBrickGraphUpdated += OnAfterConstructionChanged;
                    while (!request.CancellationToken.IsCancellationRequested)
                    {
                        await Task.Yield();
                    }
                }
                finally
                {
                    // The handler is always removed, even if it already removed itself, so no
                    // subscription outlives this call.
                    constructionChangedHandler.AfterBrickGraphUpdated -= OnAfterConstructionChanged;
                }
            }
            finally
            {
                // Any exit without a result, including errors and cancellation, reports Aborted
                // instead of leaving the request pending.
                if (request.Result == CallResult.Pending)
                    request.Result = CallResult.Aborted;
            }
        }
    }
}
