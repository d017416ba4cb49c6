/*
 * A point-of-interest root binding that clears itself on a configured layer-state transition, by
 * default any state to Navigate on the Diorama layer. The state manager is fetched, and the
 * listener registered, only when that transition names a layer. Disabling also empties the bound
 * data.
 */
using System.Collections;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestRootBinding : RootBinding<PointOfInterest>, ILayerStateCallbackOrder
    {
        public int LayerStateCallbackOrder => 100;

        [Injected] private StateManager stateManager;

        [SerializeField] private LayerStateTransition resetOnLayerStateTransition = new LayerStateTransition("Diorama",
            LayerStateTransition.StateSelector.Any, LayerStateTransition.StateSelector.Specific, "", "Navigate");

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            
            // A blank layer leaves stateManager null, which makes OnEnableEx and OnDisableEx skip
            // the listener.
            if (string.IsNullOrWhiteSpace(resetOnLayerStateTransition.Layer)) yield break;
            
            yield return GetService(out stateManager);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            if (stateManager != null)
            {
                ZALVETIA.Essentials.States.StateManager.AddListener(StateManager_LayerStateChanged, resetOnLayerStateTransition.Layer.Yield(), stateManager);    
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            // Empties the binding while disabled, so it starts unbound when enabled again.
            _data = default;
            
            if (stateManager != null)
            {
                ZALVETIA.Essentials.States.StateManager.RemoveListener(StateManager_LayerStateChanged);    
            }
        }

        private void StateManager_LayerStateChanged(StateManager stateManager, LayerStateTransition transition)
        {
            // Only the exact configured transition resets the binding; other transitions on the
            // same layer are ignored.
            if (transition == resetOnLayerStateTransition)
            {
                SetImmediate(default);
            }
        }
    }
}
