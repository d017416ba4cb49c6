/*
 * Handles WaitSwitchFlag by polling, once per Task.Yield, until one of the listed flags is set,
 * then jumping to that flag's label; polling also stops when the request is cancelled. Flags are
 * read from the machine list or the global list, depending on globalFlags. When removeFlagsOnEnd
 * is on, every listed flag is cleared as the instruction ends, however it ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region <WaitSwitchFlag> usage


    //:   Usage:    : <WaitSwitchFlag>(name1:label1+name2:label2+...)

    #endregion

    public class WaitSwitchFlagInstructionHandler : AInstructionHandler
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

        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            List<Routing> routings = new List<Routing>();
            List<string>  flags    = globalFlags ? context.GlobalFlags : context.MachineFlags;
            try
            {
                foreach ( string nameAndLabel in instruction.parameters )
                {
                    // A parameter without a label throws at s[1] before any waiting starts.
                    string[] s = nameAndLabel.Split( Colon, System.StringSplitOptions.RemoveEmptyEntries );
                    routings.Add( new Routing()
                                  {
                                          name  = s[0],
                                          label = s[1],
                                  } );
                }
                while ( !request.CancellationToken.IsCancellationRequested )
                {
                    // Each pass checks routings in parameter order, so when several flags are set
                    // in the same pass the earliest listed one wins.
                    for ( int i = 0; i < routings.Count; i++ )
                    {
                        Routing routing = routings[i];
                        if ( flags.Contains( routing.name ) )
                        {

                            // An unknown label fails the request at once instead of continuing to
                            // wait.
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
                    await Task.Yield();
                }
            }
            finally
            {
                // Cancellation leaves the loop with Result unassigned, so a still-Postponed result
                // becomes a non-recoverable error.
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
                // Removal also runs after a jump, so the flag that triggered the jump is cleared
                // too.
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
