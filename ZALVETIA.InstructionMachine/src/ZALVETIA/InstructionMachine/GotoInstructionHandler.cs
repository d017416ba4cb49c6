/*
 * Handles Goto by moving the execution context to the line of a named label within the running
 * instruction block.
 */
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{
    // node {
    //     pos: { x:-880, y:-20 },
    //     type: ':                    : <Goto>(label)'
    // }

    public class GotoInstructionHandler : AInstructionHandler
    {

        #region methods

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // A missing parameter list or an unknown label ends the request with a non-recoverable
            // error and leaves context.Line unchanged.
            if ( instruction.parameters == null )
            {
                CSDebug.LogError( $"Goto without label in instructionBlock {context.InstructionBlock.name.Quoted()}", this );
                request.Result = CallResult.CallErrorNonRecoverable;
                return;
            }
            string targetLabel = instruction.parameters[0];
            if ( !context.InstructionBlock.GetLineNumberByLabel( targetLabel, out int labelLine ) )
            {
                CSDebug.LogError( $"Label {targetLabel.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this );
                request.Result = CallResult.CallErrorNonRecoverable;
                return;
            }
            // The jump is only this assignment to context.Line, using the line number that
            // GetLineNumberByLabel reported for the label.
            context.Line   = labelLine;
            request.Result = CallResult.Ok;
        }

        #endregion
    }

}
