/*
 * Starts a minigame from an instruction and, when the minigame has an explicit context, keeps the
 * instruction running until the minigame ends. Parameters are read by position: [0] a
 * point-of-interest name, [1] a child object name, [2] a wait-for-completion flag and [3] a jump
 * label. The point of interest is looked up by name in the registry, or else taken from an
 * injected binding. The minigame is then found under it, published through the minigame binding
 * and started. After the wait loop the binding is cleared, and on a real finish the machine may
 * jump to the label.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Linq;
using UnityEngine;

namespace TelroDex.Minigames
{
    public class MinigameInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// Resolved lazily by its serialized name on the first Execute and then kept for later
        /// calls.
        /// </summary>
        [Injected]
        private RootBinding<AMinigame>             selectedMinigameBinding;
        [SerializeField]
        private String                             selectedMinigameBindingName;
        /// <summary>
        /// Fallback source for the point of interest when parameter 0 is missing or matches no
        /// registered name.
        /// </summary>
        [Injected]
        private IBinding<PointOfInterest>          selectedPointOfInterest;
        [SerializeField]
        private String                             selectedPointOfInterestName;

        private static readonly char[] colon = { ':' };

        /// <summary>
        /// Declared async void, so it returns to the caller at the first await and reports progress
        /// only through request.Result.
        /// </summary>
        protected override async void Execute(
            Instruction instruction,
            InstructionMachine.Request_Instruction request,
            InstructionMachine.ExecutionContext context)
        {
            // Every early return and any exception leave request.Result at inProgress, which the
            // finally turns into noSuccess.
            try
            {
                if (this.selectedMinigameBinding.IsNull())
                {
                    this.selectedMinigameBinding = Injection.Get<RootBinding<AMinigame>>(this, this.selectedMinigameBindingName);
                }
                // Example: parameter "Mill" picks the first registered PointOfInterest whose Name
                // is "Mill"; no parameters or no match gives null.
                PointOfInterest poi = instruction.parameters?.Length > 0
                    ? Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == instruction.parameters[0])
                    : null;

                if (poi == null)
                {
                    // Looked up again on every call that falls back here, unlike the minigame
                    // binding.
                    this.selectedPointOfInterest = Injection.Get<IBinding<PointOfInterest>>(this, this.selectedPointOfInterestName);
                    if (this.selectedPointOfInterest == null)
                    {
                        Debug.LogError("Could not find PointOfInterest with Name " + this.selectedPointOfInterestName, this);
                        return;
                    }

                    if (!this.selectedPointOfInterest.IsBound)
                    {
                        Debug.LogError("Found SelectedPointOfInterestBinding with InjectName " + this.selectedPointOfInterestName + " but no data is bound", this);
                        return;
                    }

                    poi = this.selectedPointOfInterest.Data;
                }
                
                // With no child name, the first AMinigame anywhere below the point of interest is
                // used, including inactive objects; otherwise the named descendant must carry the
                // script itself.
                String minigameChildName = instruction.parameters?.Length > 1 ? instruction.parameters[1] : null;
                AMinigame minigame;
                if (String.IsNullOrWhiteSpace(minigameChildName))
                {
                    minigame = poi.GetComponentInChildren<AMinigame>(true);
                    if (minigame == null)
                    {
                        Debug.LogError("Minigame not found on poi with Name " + poi.Name, this);
                        return;
                    }
                }
                else
                {
                    Transform minigameTransform = poi.transform.FindChild(x => x.name == minigameChildName, true);

                    if (minigameTransform == null)
                    {
                        Debug.LogError("Minigame Child with Name " + instruction.parameters[1] + " not found", this);
                        return;
                    }

                    minigame = minigameTransform.GetComponent<AMinigame>();
                    if (minigame == null)
                    {
                        Debug.LogError("Minigame Child with Name " + instruction.parameters[1] + " found but minigame script missing", this);
                        return;
                    }
                }
                
                // Publishes the chosen minigame before starting it; it is cleared again only on
                // the explicit-context path below.
                this.selectedMinigameBinding.SetImmediate(minigame);
                minigame.StartMinigame();
                var explicitContext = minigame as IMinigame_ExplicitContext;
                // Minigames without an explicit context finish the instruction at once, and the
                // binding keeps pointing at them.
                if (explicitContext == null)
                {
                    request.Result = CallResult.finished;
                    return;
                }

                var finishable = minigame as IMinigame_Finishable;
                // Parameter 2 defaults to true when it is absent or not a valid boolean, e.g.
                // "False" gives false and "maybe" gives true.
                var waitForCompletion = instruction.parameters?.Length > 2 && Boolean.TryParse(instruction.parameters[2].ToLower(), out var localWaitForCompletion) ? localWaitForCompletion : true;
                // Yields one frame at a time until cancellation, abort or, when waiting on a
                // finishable minigame, Finished turns true; with waiting off or no finishable
                // interface, only cancel or abort end the loop.
                while (!request.CancellationToken.IsCancellationRequested && (!waitForCompletion || finishable == null || !finishable.Finished) && !explicitContext.Aborted)
                {
                    await Task.Yield();
                }
                if (!this.selectedMinigameBinding.IsNull())
                {
                    this.selectedMinigameBinding.SetImmediate(null);
                }

                // On cancellation no result is set here, so the finally reports noSuccess.
                if (!request.CancellationToken.IsCancellationRequested)
                {
                    var jumpLabel = instruction.parameters?.Length > 3 ? instruction.parameters[3] : "";
                    // The jump happens only when the minigame actually finished; an abort ends the
                    // instruction as finished without jumping.
                    if (finishable != null && finishable.Finished && !String.IsNullOrWhiteSpace(jumpLabel))
                    {
                        if (!context.InstructionBlock.GetLineNumberByLabel(jumpLabel, out int lineNumber))
                        {
                            CSDebug.LogError($"Label {jumpLabel.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this);
                            request.Result = CallResult.noSuccess;
                            return;
                        }
                        // Moves the machine's current line to the label's line, so execution
                        // continues from there.
                        context.Line = lineNumber;
                    }

                    request.Result = CallResult.finished;
                }
            }
            finally
            {
                // Covers early returns, exceptions and cancellation in one place.
                if (request.Result == CallResult.inProgress)
                    request.Result = CallResult.noSuccess;
            }
        }
    }
}
