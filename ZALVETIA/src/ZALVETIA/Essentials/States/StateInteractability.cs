/*
 * Drives an Interactability's interactable flag from a logical expression over layer:state terms,
 * using the injected StateManager, requested in AwakeEx by stateManagerName, as the search origin.
 * On enable it registers one listener for each distinct layer named in the expression and
 * evaluates at once. Each later layer change or service change re-evaluates and passes the result
 * to SetInteractable, and disabling removes the listener from every group it was added to.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ZALVETIA.Essentials.States
{

    public class StateInteractability : Interactability, ILayerStateCallbackOrder
    {
        #region InitializeyStuff
        [Injected]
        private StateManager stateManager;

        [SerializeField]
        private string stateManagerName;

        [SerializeField, TextArea, FormerlySerializedAs("visibilityCondition"), Tooltip("Expression that defines the visibility depending on the states/layers e.g. LayerName:StateName & LayerName2:StateName2")]
        private string interactabilityCondition;
        /// <summary>
        /// Parsed lazily on the first ObservedLayers read and kept afterwards, so later edits to
        /// interactabilityCondition change evaluation but not which layers are observed.
        /// </summary>
        private IEnumerable<LayerState> _observedLayerStates;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), TryGetService(out stateManager, stateManagerName, false));
            overrideOrder = GetComponent<StateVisibilityOverrideCallbackOrder>();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Evaluating right after registering applies the current states instead of waiting for
            // the first change event.
            StateManager.AddListener(StateManagerListener_LayerStateChanged, ObservedLayers, stateManager);
            CheckNewInteractability();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManagerListener_LayerStateChanged);
        }

        #endregion

        #region seriously, wtf is this part doing here??
        private StateVisibilityOverrideCallbackOrder overrideOrder;
        public int LayerStateCallbackOrder
        {
            // StateManager.AddListener reads this through the callback's Target only when
            // registering; groups run in ascending order, so a lower Order is notified earlier,
            // and a changed Order applies from the next enable.
            get { return (overrideOrder == null) ? 0 : overrideOrder.Order; }
        }

        private IEnumerable<string> ObservedLayers
        {
            get
            {
                if (_observedLayerStates == null)
                    LogicalExpressionParser<LayerState>.ParseExpression(interactabilityCondition, LayerState.LayerState_ParseFunction, out _observedLayerStates);
                // If parsing leaves the terms null, this returns null, AddListener registers
                // nothing, and the next read parses again.
                return _observedLayerStates?.Select(x => x.Layer).Distinct();
            }
        }

        #endregion
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            CheckNewInteractability();
        }

        private void StateManagerListener_LayerStateChanged(StateManager a, LayerStateTransition _2)
        {
            CheckNewInteractability();
        }

        private bool EvaluateInteractability()
        {
            // When the expression evaluates, its result is the interactable value, and an
            // evaluation failure logs and makes the element not interactable.
            if (LogicalExpressionParser<LayerState>.EvaluateExpression(interactabilityCondition, LayerState.LayerState_ParseFunction, LayerState_EvalFunction, out var isInteractable))
                return isInteractable;
            Debug.LogError("Failed to evaluate state expression '" + interactabilityCondition + "' on GameObject " + gameObject.name, gameObject);
            return false;
        }

        private void CheckNewInteractability()
        {
            // Catching here keeps an exception from escaping into StateManager's combined
            // delegate, where it would stop the listeners after this one.
            try
            {
                SetInteractable(EvaluateInteractability());
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString() + " GameObject:" + gameObject.name, gameObject);
            }
        }

        private LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg)
        {
            bool wasError;
            // The injected manager may be null; IsSet reports an error when the layer resolves but
            // the state is outside its allowed list, and the value is then false.
            return new LogicalExpressionEvalFunctionOutput() { retValue = StateManager.IsSet(arg, out wasError, stateManager), wasError = wasError };
        }
    }
}
