/*
 * Handles Wait by counting down a number of seconds, parsed with the invariant culture,
 * subtracting Time.deltaTime after each Task.Yield until the time runs out or the request is
 * cancelled.
 */
using System.Globalization;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Dependency;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region Usage

    //:   Usage:  <Wait>(seconds)

    /// <example>
    /// node {
    ///     pos: { x:-104, y:-162 },
    ///     type: ':                       : <Wait>(1)'
    /// }
    /// </example>
    /// <example>
    /// node {
    ///     pos: { x:314, y:-168 },
    ///     type: ':         : <If>(gameData:isUnlocked) -> <SetLayerState>(enableOptionButtons) + <SetLayerState>(lockOptionButtons) + <Wait>(0.5) <-> <Goto>(op5)'
    /// }
    /// </example>

    #endregion

    public class WaitInstructionHandler : AInstructionHandler
    {

        #region methods

        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            // A null parameter list counts as zero seconds; a non-numeric value makes float.Parse
            // throw.
            float time = float.Parse( instruction.parameters?[0] ?? "0", NumberStyles.Float, CultureInfo.InvariantCulture );
            if ( time == 0 )
            {
                // Only an exact zero runs the DependencySynchronizer queue; a negative time skips
                // it and succeeds at once.
                DependencySynchronizer.RunQueue();
            }
            while ( time > 0 && !request.CancellationToken.IsCancellationRequested )
            {
                time -= Time.deltaTime;
                await Task.Yield();
            }
            // Example: 0.05 seconds at deltaTime 0.02 leaves 0.03, 0.01, then -0.01, so the result
            // is Ok after three passes; cancellation before that gives an error.
            request.Result = time <= 0 ? CallResult.Ok : CallResult.CallErrorNonRecoverable;
        }

        #endregion

    }

}
