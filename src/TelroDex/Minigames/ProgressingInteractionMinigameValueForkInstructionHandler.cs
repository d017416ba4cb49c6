/*
 * Handles a fork instruction. The remaining parameters are value:label pairs, compared as
 * invariant-culture text, and a [default] entry serves as the fallback. A match sets the execution
 * context to the label's line and marks the request Cancelled. The finally block turns any result
 * still Undefined into Failed, which covers no match, an unbound binding and exceptions.
 */
using System;
using System.Globalization;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using InstructionMachine = ZALVETIA.InstructionMachine.InstructionMachine;

namespace TelroDex.Minigames
{
    /* Reads the persistent float value from the point of interest named in the first parameter,
     * otherwise falls back to the injected minigame binding (that's where the nulls come from),
     * and jumps to the label whose value matches
     */
    public class ProgressingInteractionMinigameValueForkInstructionHandler : AInstructionHandler
    {
        /// <summary>
        /// This is the separator between the tested value and the label in each parameter.
        /// </summary>
        private static readonly char[] Colon = {':'};

        [Injected]
        private IBinding<ProgressingInteractionMinigame> minigameBinding;

        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                var minigamePoiName = instruction.parameters[0];
                ProgressingInteractionMinigame minigame = null;
                PersistentFloatBindingValue persistentValue = null;

                if (!string.IsNullOrWhiteSpace(minigamePoiName))
                {
                    var minigamePoi = Registry<PointOfInterest>.Elements.FirstOrDefault(x => x.Name == minigamePoiName);
                    if (minigamePoi != null)
                    {
                        persistentValue = minigamePoi.GetComponentInChildren<PersistentFloatBindingValue>();
                    }
                }

                if (persistentValue == null)
                {
                    // The binding is looked up on first use and kept for later executions.
                    if (minigameBinding.IsNull())
                    {
                        Injection.Get(out minigameBinding, this);
                    }

                    if (!minigameBinding.IsBound)
                    {
                        // An unbound minigame leaves the result Undefined, which the finally block
                        // turns into Failed.
                        return;
                    }

                    minigame = minigameBinding.Data;
                }

                var value = persistentValue != null ? persistentValue.BoundValue : minigame.Value;
                // Values are compared as text, so a parameter must match this exact form: 2f
                // formats as "2" and 0.5f as "0.5", so a parameter of "2.0" never matches.
                var valueText = value.ToString(CultureInfo.InvariantCulture);
                string defaultLabel = null;

                for (var i = 1; i < instruction.parameters.Length; i++)
                {
                    var parts = instruction.parameters[i].Split(Colon);
                    var testedValueText = parts[0];

                    // [default] is matched case-insensitively and only remembered, so a later
                    // exact match still wins; if several defaults appear, the last one is used.
                    if (testedValueText.ToLower() == "[default]")
                    {
                        defaultLabel = parts[1];
                    }
                    else if (valueText == testedValueText)
                    {
                        GotoLabel(request, context, parts[1]);
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(defaultLabel))
                {
                    GotoLabel(request, context, defaultLabel);
                }
            }
            finally
            {
                // Any path that set no result ends as Failed, including no match without a default
                // and an exception; a successful jump has already set Cancelled.
                if (request.Result == CallResult.Undefined)
                {
                    request.Result = CallResult.Failed;
                }
            }
        }
        
        private void GotoLabel(InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context, string label)
        {
            // A missing label is logged and fails the request, and the context line is left
            // unchanged.
            if (!context.InstructionBlock.GetLineNumberByLabel(label, out var lineNumber))
            {
                CSDebug.LogError("Label " + label.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
                request.Result = CallResult.Failed;
                return;
            }

            context.Line = lineNumber;
            request.Result = CallResult.Cancelled;
        }
    }
}
