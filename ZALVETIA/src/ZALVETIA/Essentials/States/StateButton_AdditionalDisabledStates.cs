/*
 * StateButton variant that also listens to every layer in its list and disables the button while
 * any listed state is set, instead of applying the base single-state rule.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
namespace ZALVETIA.Essentials.States
{
    public class StateButton_AdditionalDisabledStates : StateButton
    {
        [SerializeField] private List<LayerState> disabledWhenInStates = new List<LayerState>();

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            StateManager.AddListener(StateManager_LayerStateChanged, ObservedLayers, stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged);
        }

        protected override void UpdateInteractability()
        {
            // Replaces the base rule, so disabledWhenStateSet and setFromStack have no effect on
            // interactability here; an empty list leaves the button interactable.
            UpdateInteractability(!disabledWhenInStates.Exists(x => StateManager.IsSet(x, stateManager)));
        }

        private IEnumerable<string> ObservedLayers
        {
            get { return disabledWhenInStates.Select(x => x.Layer); }
        }
    }
}
