/*
 * Jumps the instruction block to one of two labels, depending on whether InventoryHandler.HasItem
 * finds the named item in at least the given quantity. The quantity is optional, so both label
 * positions shift with the parameter count. Any early return or exception leaves the result at
 * NONE, and the finally block maps that to ERROR.
 */
using System;
using TelroDex.Inventories;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
    public class InventoryItemCheckSwitchInstructionHandler : AInstructionHandler
    {
        protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                int length = instruction.parameters.Length;
                if (length != 3 && length != 4)
                {
                    Debug.LogError("[StoryInventoryItemCheckSwitchInstructionHandler] requires 3 or 4 Arguments split by space \"ItemName [Quantity] Label_True Label_False\"");
                }
                
                // "Key 2 Yes No" parses 2 and uses labels 2 and 3. "Key Yes No" fails to parse
                // "Yes", so the quantity falls back to 1.
                if (!Int32.TryParse(instruction.parameters[1], global::System.Globalization.NumberStyles.Integer, global::System.Globalization.CultureInfo.InvariantCulture, out var qty))
                {
                    qty = 1;
                }

                // With 3 parameters the labels sit at indices 1 and 2; with 4 they sit at 2 and 3.
                var labelIndex = length == 3 ? 1 : 2;
                var labelName = InventoryHandler.HasItem(instruction.parameters[0], qty) ? instruction.parameters[labelIndex] : instruction.parameters[labelIndex + 1];

                if (!context.InstructionBlock.GetLineNumberByLabel(labelName, out var lineNumber))
                {
                    CSDebug.LogError("Label " + labelName.Quoted() + " not found in instructionBlock " + context.InstructionBlock.name.Quoted(), this);
                    // Returning without a result lets the finally block report ERROR.
                    return;
                }

                // Moving context.Line to the label's line is what performs the jump.
                context.Line = lineNumber;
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
