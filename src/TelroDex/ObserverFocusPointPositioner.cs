/*
 * Moves a Cinemachine target mover to the selected minifigure when the configured reset transition
 * happens and a given state is set. AwakeEx waits for the state manager, the minifigure binding
 * and the mover, and OnEnableEx then listens on the reset transition's layer only.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    public class ObserverFocusPointPositioner : InitializationBehaviour
    {
        [SerializeField] private Cinemachine_CameraTargetMover mover;
        [Injected] private IBinding<MinifigureAnimatorUpdater> selectedMinifigureBinding;
        [SerializeField] private string selectedMinifigureBindingName;
        [Injected] private StateManager stateManager;
        
        [SerializeField] private LayerStateTransition resetTransition;
        [SerializeField] private LayerState stateCheckOnTransition;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out stateManager),
                GetService(out selectedMinifigureBinding, selectedMinifigureBindingName),
                this.WaitForServiceToAwake(mover)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            StateManager.AddListener(StateManager_LayerStateChanged, resetTransition.Layer.Yield(), stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged);
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            if (transition != resetTransition) return;
            // Both the exact transition and the extra state must match before the mover is moved.
            if (!StateManager.IsSet(stateCheckOnTransition, stateManager)) return;

            // Snaps the mover to the minifigure's current position with no easing.
            mover.transform.position = selectedMinifigureBinding.Data.transform.position;
        }
    }
}
