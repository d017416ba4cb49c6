/*
 * Handles WaitFlags by polling, once per Task.Yield, until the listed flags are set in the machine
 * or global flag list, or until the request is cancelled. waitForAll chooses between requiring
 * every listed flag and requiring any one of them. removeFlagsOnEnd clears the listed flags
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region <WaitFlags> usage


    //:   Usage:    : <WaitFlags>(flag1+flag2...)

    #endregion

    public class WaitFlagsInstructionHandler : AInstructionHandler
    {

        #region fields

        [SerializeField ]
        [Tooltip( "false: Use machine flags - only during current instructionBlock.\n" +
                  "true: Use global flags - shared between machines and calles." )]
        private bool globalFlags;

        [SerializeField]
        private bool removeFlagsOnEnd;

        [SerializeField ]
        [Tooltip( "false: Wait for at least one of given flags is set.\n" +
                  "true: Wait for all given flags are set." )]
        private bool waitForAll = true;

        #endregion

        #region methods

        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            List<string> flags = globalFlags ? context.GlobalFlags : context.MachineFlags;
            try
            {
                while ( !request.CancellationToken.IsCancellationRequested )
                {

                    if ( waitForAll )
                    {
                        // Except leaves the listed flags that are not yet set. For example,
                        // parameters (a+b) with flags [a] keep waiting here, while the any-mode
                        // Intersect below would succeed. An empty list succeeds at once in this
                        // mode and never in any-mode.
                        if ( instruction.parameters.Except( flags ).Count() == 0 )
                        {
                            request.Result = CallResult.Ok;
                            break;
                        }
                    }
                    else
                    {
                        if ( instruction.parameters.Intersect( flags ).Count() > 0 )
                        {
                            request.Result = CallResult.Ok;
                            break;
                        }
                    }
                    await Task.Yield();

                }
            }
            finally
            {

                // Cancellation leaves the loop without setting Result, so a still-Postponed result
                // becomes a non-recoverable error.
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
                // Flags are removed on every exit, whether the wait succeeded, was cancelled or
                // threw.
                if ( removeFlagsOnEnd )
                {
                    for ( int i = 0; i < instruction.parameters.Length; i++ )
                    {
                        flags.Remove( instruction.parameters[i] );
                    }
                }

            }
        }

        #endregion

    }

}
