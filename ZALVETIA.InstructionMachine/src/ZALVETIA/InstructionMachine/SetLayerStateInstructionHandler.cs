/*
 * Handles SetLayerState by resolving a StateManager and setting one or more layers to given
 * states. A trailing 'sm:name' parameter overrides the serialized default manager name. The
 * resolved manager is cached in the stateManager field across calls and replaced when the name
 * changes or it leaves the StateManager registry. Lookup tries TryGetService first, then searches
 * the registry by InjectName, and after one Task.Yield retries both before throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;
using UnityEngine.Serialization;


namespace ZALVETIA.InstructionMachine
{

    #region Usage

    //:   Usage:  <SetLayerState>(layerName:layerState)

    /// <example>
    /// node {
    ///     pos: { x:805, y:-162 },
    ///     type: ':           : <If>(gameData:isUnlocked) -> <SetLayerState>(enableOptionButtons) + <SetLayerState>(lockOptionButtons) + <Wait>(0.5) <-> <Goto>(op5)'
    /// }
    /// </example>
    /// <example>
    /// node {
    ///     pos: { x:1080, y:-160 },
    ///     type: ':          : <SetLayerState>(enableOptionButtons) -> <Goto>(op2) -> <Label>(op3) -> <SetLayerState>(lockOptionButtons) -> <Goto>(op4) -> <Label>(op5) -> <WaitFlags>(OK_OnSinglePlayerOptions) -> <Label>(op6) -> <SetLayerState>(hidden) -> <SetLayerState>(showCenterLockConfirmButton)'
    /// }
    /// </example>

    #endregion

    public class SetLayerStateInstructionHandler : AInstructionHandler
    {

        #region fields

        private static char[] splitChars = {':'};

        [Injected]
        private StateManager stateManager;

        [SerializeField, FormerlySerializedAs( "stateManagerName" )]
        private string defaultStateManagerInjectName;

        #endregion

        #region methods

        protected internal override async void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context)
        {
            try
            {
                string stateManagerInjectName = defaultStateManagerInjectName;
                // Example: parameters (menu:shown+sm:ui) select the manager named ui; without an
                // sm: suffix the serialized default name is used.
                if ( instruction.parameters.Last().StartsWithFast( "sm:" ) )
                {
                    stateManagerInjectName = instruction.parameters.Last().Substring( 3 );
                }

                if ( stateManager != null && stateManager.InjectName != stateManagerInjectName )
                {
                    stateManager = null;
                }
                // A cached manager that is no longer in the registry is treated as gone and is
                // looked up again.
                if ( stateManager == null || !Registry<StateManager>.Elements.Contains( stateManager ) )
                {
                    TryGetService( out stateManager, stateManagerInjectName );
                    if ( stateManager == null && !String.IsNullOrWhiteSpace( stateManagerInjectName ) )
                    {
                        stateManager = Registry<StateManager>.Elements.FirstOrDefault( x => x.InjectName == stateManagerInjectName );
                    }
                    if ( stateManager == null )
                    {
                        // Yielding once lets the lookup be retried after the caller has continued,
                        // so a manager that registers in the meantime can still be found; the
                        // handler returns to its caller here with Result not yet assigned.
                        await Task.Yield();
                        TryGetService( out stateManager, stateManagerInjectName );
                        if ( stateManager == null && !String.IsNullOrWhiteSpace( stateManagerInjectName ) )
                        {
                            stateManager = Registry<StateManager>.Elements.FirstOrDefault( x => x.InjectName == stateManagerInjectName );
                        }
                        if ( stateManager == null )
                        {
                            // The exception passes through finally, which turns a still-Postponed
                            // Result into a non-recoverable error.
                            throw new NullReferenceException( "stateManager is null" );
                        }
                    }
                }


                for ( int i = 0; i < instruction.parameters.Length; i++ )
                {
                    string[] layerAndState = instruction.parameters[i].Split( splitChars );
                    string   layer         = layerAndState[0];
                    // Only the last parameter is skipped as the manager selector; an sm: entry
                    // anywhere else is set as a layer named sm.
                    if ( i == instruction.parameters.Length - 1 && layer == "sm" )
                    {
                        //skip, it is stateManager injectionName
                        continue;
                    }
                    // A parameter without a colon, such as 'hidden', sets that layer to the empty
                    // state.
                    string state = layerAndState.Length < 2 ? "" : layerAndState[1];
                    stateManager.Set( layer, state, false );
                }
                request.Result = CallResult.Ok;
            }
            finally
            {
                if ( request.Result == CallResult.Postponed )
                {
                    request.Result = CallResult.CallErrorNonRecoverable;
                }
            }
        }

        #endregion


    }

}
