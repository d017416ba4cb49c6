/*
 * Handles SwitchFlag by jumping to the label of the first listed flag that is currently set, or by
 * finishing without a jump when none is set. Flags come from the context's machine list or its
 * global list, depending on globalFlags. When removeFlagsOnEnd is on, the named flags are removed
 * as the instruction finishes.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region <SwitchFlag> usage


    //:   Usage:    : <SwitchFlag>(name1:label1+name2:label2+...)

    #endregion

    public class SwitchFlagInstructionHandler : AInstructionHandler
    {

        #region fields

        private static readonly char[] Colon = new [] { ':' };


        [SerializeField]
        private bool removeFlagsOnEnd;

        [SerializeField ]
        [Tooltip( "false: Use machine flags - only during current instructionBlock.\n" +
                  "true: Use global flags - shared between machines and calles." )]
        private bool globalFlags;

        /// <summary>
        /// One name:label pair parsed from a parameter.
        /// </summary>
        private struct Routing
        {
            public string name;
            public string label;
        }

        #endregion

        #region methods

        protected internal override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            List<Routing> routings = new List<Routing>();
            List<string>  flags    = globalFlags ? context.GlobalFlags : context.MachineFlags;
            try
            {
                foreach ( string nameAndLabel in instruction.parameters )
                {
                    // Empty pieces are dropped, so a parameter that lacks its label throws
                    // IndexOutOfRangeException at s[1], and the finally block settles the outcome.
                    string[] s = nameAndLabel.Split( Colon, System.StringSplitOptions.RemoveEmptyEntries );
                    routings.Add( new Routing()
                                  {
                                          name  = s[0],
                                          label = s[1],
                                  } );
                }
                // Checks follow parameter order, not flag order: with flags [b, a] and parameters
                // (a:la+b:lb) the jump goes to la.
                for ( int i = 0; i < routings.Count; i++ )
                {
                    Routing routing = routings[i];
                    if ( flags.Contains( routing.name ) )
                    {

                        if ( !context.InstructionBlock.GetLineNumberByLabel( routing.label, out int labelLine ) )
                        {
                            CSDebug.LogError( $"Label {routing.label.Quoted()} not found in instructionBlock {context.InstructionBlock.name.Quoted()}", this );
                            request.Result = CallResult.CallErrorNonRecoverable;
                            return;
                        }
                        context.Line   = labelLine;
                        request.Result = CallResult.Ok;
                        return;
                    }
                }
                // Having no flag set still counts as success, and context.Line is left as it was.
                request.Result = CallResult.Ok;
            }
            finally
            {
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
                // Removal covers the flag of every routing parsed so far, whether it was set or
                // not, and it runs on every exit, including label errors and exceptions.
                if ( removeFlagsOnEnd )
                {
                    for ( int i = 0; i < routings.Count; i++ )
                    {
                        flags.Remove( routings[i].name );
                    }
                }
            }
        }

        #endregion

    }

}
