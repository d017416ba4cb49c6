/*
 * Mirrors the ConstructionSpot layer of a named state manager into an Animator by playing the
 * state whose name equals the layer state. Each transition plays its target state, and a service
 * change replays the current state.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using UnityEngine;

namespace TelroDex
{
    public class SetSelectedConstructionSpotStateDrivenCameraState : InitializationBehaviour
    {
        [Injected] private StateManager stateManager;
        [SerializeField] private string stateManagerName;

        private Animator animator;

        protected override IEnumerable AwakeEx()
        {
            // The Animator is read from this object before waiting for services.
            animator = this.GetComponent<Animator>();

            yield return WaitAll(
                base.AwakeEx(),
                GetService(out stateManager, stateManagerName)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            StateManager.AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield(), stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged);
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            if (!transition.Valid) return;

            UpdateAnimatorState(transition.StateTo);
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // Plays a state only when the layer has one.
            if (StateManager.GetState("ConstructionSpot", out var state, stateManager))
            {
                UpdateAnimatorState(state);
            }
        }

        private void UpdateAnimatorState(string state)
        {
            // The layer state string is used directly as the Animator state name, so the two must
            // match.
            animator.Play(state);
        }
    }
}
