/*
 * Keeps a NavMeshSurface built around the selected minifigure while a layer-state expression
 * holds. An async loop started in OnEnableEx polls once per iteration. It enables or disables the
 * surface by the expression and re-centers it near the minifigure. It rebuilds or updates the nav
 * mesh when forced, when no data exists, or when the minifigure has moved far enough. A
 * state-manager listener on the expression's layers plus CutsceneNavMesh reacts between
 * iterations, and disabling cancels the loop and removes the listener.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.InstructionMachine;
using UnityEngine;
using UnityEngine.AI;

namespace TelroDex
{
    /// <summary>
    /// Order -100 makes Unity run this component's callbacks before default-order scripts.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class NavMeshBuilder : InitializationBehaviour
    {
        [SerializeField] private NavMeshSurface navMeshSurface;
        [SerializeField] private float centerYOffset;
        [Injected] private StateManager stateManager;
        [TextArea] [SerializeField] private string visibilityCondition;
        [Injected] private IBinding<MinifigureAnimatorUpdater> selectedMinifigureBinding;
        [SerializeField] private string selectedMinifigureBindingName;
        /// <summary>
        /// Distance the minifigure must move from lastHopPosition before a changed center alone
        /// triggers a rebuild.
        /// </summary>
        [SerializeField] private float recalculateMinOffset = 10;

        private CancellationTokenSource cts;
        /// <summary>
        /// Set by ScheduleForceUpdate, AgentHeightOffset changes, enabling and reactivation;
        /// cleared by the next rebuild.
        /// </summary>
        private bool forceUpdate;

        /// <summary>
        /// Minifigure position at the last rebuild.
        /// </summary>
        private Vector3 lastHopPosition;
        [SerializeField] private float _agentHeightOffset;

        public float AgentHeightOffset
        {
            get => _agentHeightOffset;
            set
            {
                // Equal values return early so only a real change forces a rebuild.
                if (_agentHeightOffset == value) return;
                _agentHeightOffset = value;
                ScheduleForceUpdate();
            }
        }

        [SerializeField] private bool fireNavMeshCreatedInstructionEvent;

        public bool Active
        {
            get
            {
                // Each LayerState term is resolved through LayerState_EvalFunction; a failed parse
                // or evaluation logs an error and counts as inactive.
                if (LogicalExpressionParser<LayerState>.EvaluateExpression(visibilityCondition,
                        LayerState.LayerState_ParseFunction, LayerState_EvalFunction, out var retVal))
                {
                    return retVal;
                }
                else
                {
                    Debug.LogError($"Failed to evaluate state expression '{visibilityCondition}' on GameObject {gameObject.name}", gameObject);
                    return false;
                }
            }
        }

        /// <summary>
        /// Filled on first use of ObservedLayers; if parsing leaves it null, parsing is retried on
        /// each access.
        /// </summary>
        private System.Collections.Generic.IEnumerable<LayerState> _observedLayerStates;

        private System.Collections.Generic.IEnumerable<string> ObservedLayers
        {
            get
            {
                if (_observedLayerStates == null)
                {
                    LogicalExpressionParser<LayerState>.ParseExpression(visibilityCondition, LayerState.LayerState_ParseFunction, out _observedLayerStates);
                }

                // Distinct layer names of the expression's terms plus CutsceneNavMesh, so cutscene
                // transitions are heard too; a layer used twice is listed once.
                return _observedLayerStates?.Select(x => x.Layer).Append("CutsceneNavMesh").Distinct();
            }
        }
        
        private bool wasActive;
        
        /// <summary>
        /// Always returns true, the value just assigned.
        /// </summary>
        public bool ScheduleForceUpdate() => forceUpdate = true;
        
        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out selectedMinifigureBinding, selectedMinifigureBindingName, false),
                GetService(out stateManager));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Resetting both flags makes the first active iteration rebuild even if nav mesh data
            // already exists.
            wasActive = false;
            forceUpdate = true;

            // A fresh token per enable; OnDisableEx cancels the previous one, ending the old loop.
            cts = new CancellationTokenSource();
            UpdateNavMesh(cts.Token);

            ZALVETIA.Essentials.States.StateManager.AddListener(StateManager_LayerStateChanged, ObservedLayers, stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            cts?.Cancel();
            cts = null;

            ZALVETIA.Essentials.States.StateManager.RemoveListener(StateManager_LayerStateChanged);
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            // Entering CutsceneNavMesh True clears wasActive, so the next active loop iteration
            // forces a rebuild.
            if (transition == LayerStateTransition.FromAnyToSpecific(new LayerState("CutsceneNavMesh", "True")))
            {
                wasActive = false;
            }

            // Turns the surface on as soon as the expression becomes true, before the loop
            // re-evaluates it.
            if (!wasActive && Active)
            {
                navMeshSurface.enabled = true;
            }
        }

        private async void UpdateNavMesh(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // With no minifigure selected there is no reference position, so the loop just
                    // waits and polls again.
                    if (!selectedMinifigureBinding.IsBound)
                    {
                        await Task.Yield();
                        continue;
                    }

                    bool isActive = Active;
                    // A false-to-true change of Active forces a rebuild: wasActive false and
                    // isActive true set forceUpdate.
                    forceUpdate |= isActive && !wasActive;
                    wasActive = isActive;

                    navMeshSurface.enabled = isActive;

                    if(isActive)
                    {
                        var referencePosition = selectedMinifigureBinding.Data.transform.position;
                        var newCenter = LegoGrid.AlignWithGrid(referencePosition + Vector3.up * centerYOffset);

                        // With the default recalculateMinOffset of 10, a changed center after a
                        // 12-unit move rebuilds, while one after a 6-unit move does not.
                        if (forceUpdate || navMeshSurface.navMeshData == null ||
                            (navMeshSurface.center != newCenter &&
                            Vector3.Distance(referencePosition, lastHopPosition) > recalculateMinOffset))
                        {
                            forceUpdate = false;
                            lastHopPosition = referencePosition;
                            
                            navMeshSurface.center = newCenter;
                            
                            // Default settings are passed unless an agent height offset is set;
                            // then the surface's own settings are copied with agentHeight raised
                            // by the offset.
                            NavMeshBuildSettings buildSettings = default;
                            if (AgentHeightOffset != 0)
                            {
                                buildSettings = navMeshSurface.GetBuildSettings();
                                buildSettings.agentHeight += AgentHeightOffset;
                            }

                            // The first build uses BuildNavMesh; later ones await an update of the
                            // existing data.
                            if (navMeshSurface.navMeshData == null)
                            {
                                await Task.Yield(); //BuildNavMesh doesn't work when run multiple times on the same frame...
                                navMeshSurface.BuildNavMesh(buildSettings);
                            }
                            else
                            {
                                await navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData, buildSettings);
                            }
                        }
                        
                        // Fires on every active iteration, not only after a rebuild.
                        if (fireNavMeshCreatedInstructionEvent)
                        {
                            InstructionMachine.FireInstructionEvent("NavMeshCreated");
                        }
                    }

                    await Task.Yield();
                }
                catch (OperationCanceledException) { }
                
            }
        }
        
        /// <summary>
        /// Passes the state manager's lookup result and its error flag back to the expression
        /// parser.
        /// </summary>
        private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg) => new LogicalExpressionEvalFunctionOutput
        {
            retValue = stateManager.IsSet(arg, out var wasError),
            wasError = wasError
        };
    }
}
