/*
 * Handles ValueSwitch by comparing the first parameter with each case:label pair and jumping to
 * the label of the matching case, with a [default] label as the fallback. GotoLabel resolves the
 * label and writes the outcome for both the case path and the default path.
 */
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region ValueSwitch usage


    //:   Usage:  <ValueSwitch>(valueName; case1:label1; case2:label2; case3:label3 ...)

    #endregion

    public class ValueSwitchInstructionHandler : AInstructionHandler
    {

        #region fields

        private static readonly char[] Colon = new [] { ':' };

        #endregion

        #region methods

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                string value        = instruction.parameters[0];
                string defaultLabel = null;
                for ( int i = 1; i < instruction.parameters.Length; i++ )
                {
                    string[] caseAndTarget = instruction.parameters[i].Split( Colon );
                    string   @case         = caseAndTarget[0];
                    // The default marker is matched case-insensitively and may appear anywhere in
                    // the list; a later default overwrites an earlier one.
                    if ( @case.ToLower() == "[default]" )
                    {
                        defaultLabel = caseAndTarget[1];
                        continue;
                    }
                    // Case comparison is exact and case-sensitive, and a match wins over any
                    // default: (B; A:la; [default]:ld; B:lb) jumps to lb.
                    if ( value == @case )
                    {
                        GotoLabel( request, context, caseAndTarget[1] );
                        return;
                    }
                }
                // With no match and no usable default, Result is left untouched, so a
                // still-Postponed result becomes a non-recoverable error in finally.
                if ( !string.IsNullOrWhiteSpace( defaultLabel ) )
                {
                    GotoLabel( request, context, defaultLabel );
                    return;
                }
            }
            finally
            {
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
            }
        }

        /// <summary>
        /// Shared jump step: an unknown label is logged and fails the request; otherwise
        /// context.Line moves to the label and Result is Ok.
        /// </summary>
        private void GotoLabel(InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context, string label)
        {
            if ( !context.InstructionBlock.GetLineNumberByLabel( label, out int labelLine ) )
            {
                CSDebug.LogError( $"Label {label.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this );
                request.Result = CallResult.CallErrorNonRecoverable;
                return;
            }
            context.Line   = labelLine;
            request.Result = CallResult.Ok;
        }

        #endregion

    }

}
