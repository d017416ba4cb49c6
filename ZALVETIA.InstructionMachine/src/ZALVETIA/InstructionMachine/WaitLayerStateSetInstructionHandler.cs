/*
 * Handles WaitLayerStateSet by resolving a StateManager and then polling, once per Task.Yield,
 * until a layer reaches a given state or the request is cancelled. The manager is cached in the
 * stateManager field and looked up again when the requested name differs from it or it has left
 * the registry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;


namespace ZALVETIA.InstructionMachine
{

    #region Usage

    //:   Usage:  <WaitLayerStateSet>(layerName:layerState)

    /// <example>
    /// node {
    ///     pos: { x:312, y:-462 },
    ///     type: ':              <WaitLayerStateSet>(ClickConfirmMessageBox:ShowMessageChoice)'
    /// }
    ///     node {
    ///         pos: { x:312, y:-462 },
    ///         type: ':              <WaitLayerStateSet>(ClickConfirmMessageBox:ShowMessageChoice+sm:default)'
    ///     }
    /// </example>

    #endregion

    public class WaitLayerStateSetInstructionHandler : AInstructionHandler
    {

        #region fields

        private static char[] splitChars = {':'};

        [Injected]
        private StateManager stateManager;

        [SerializeField]
        private string stateManagerName;

        #endregion

        #region methods

        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            string stateManagerInjectName = this.stateManagerName;
            // The second parameter names the manager, with or without an sm: prefix, and then
            // takes the place of the serialized stateManagerName; any parameters after it are
            // ignored.
            if ( instruction.parameters.Length > 1 )
            {
                stateManagerInjectName = instruction.parameters[1];
                if ( stateManagerInjectName.StartsWithFast( "sm:" ) )
                {
                    stateManagerInjectName = stateManagerInjectName.Substring( 3 );
                }
            }
            if ( stateManager != null && stateManager.InjectName != stateManagerInjectName )
            {
                stateManager = null;
            }
            if ( stateManager == null || !Registry<StateManager>.Elements.Contains( stateManager ) )
            {
                TryGetService( out stateManager, stateManagerInjectName );
                if ( stateManager == null && !String.IsNullOrWhiteSpace( stateManagerInjectName ) )
                {
                    // First throws when no registered manager has that name; a blank name skips
                    // this search and goes on to the null check.
                    stateManager = Registry<StateManager>.Elements.First( (x) => x.InjectName == stateManagerInjectName );
                }
                if ( stateManager == null )
                {
                    // A failed lookup throws before Result is assigned.
                    throw new NullReferenceException( "stateManager is null" );
                }
            }
            string[] layerAndState = instruction.parameters[0].Split( splitChars );
            string   layer         = layerAndState[0];
            // A parameter without a colon waits for the empty state.
            string   state         = layerAndState.Length < 2 ? "" : layerAndState[1];
            while ( !StateManager.IsSet( layer, state, stateManager ) && !request.CancellationToken.IsCancellationRequested )
            {
                await Task.Yield();
            }
            // The state is checked once more, so a cancelled wait still gives Ok if the state was
            // reached and an error otherwise.
            request.Result = StateManager.IsSet( layer, state, stateManager ) ? CallResult.Ok : CallResult.CallErrorNonRecoverable;
        }

        #endregion

    }

}
