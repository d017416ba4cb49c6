/*
 * Passes movement input to the character controller of the bound minifigure, but only while a
 * layer-state condition holds. Initialization waits for three services, each fetched by its
 * configured name. The Move handler is attached on enable and detached on disable. Each move event
 * checks the binding and the condition before forwarding the vector together with its input space.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;

namespace TelroDex
{
    public class CharacterMovement : InitializationBehaviour
    {
		#region Fields
        [Injected]
        CharacterMovement_InputDelegator characterMovementInputDelegator;
        [SerializeField]
        string characterMovementInputDelegatorName;
        [Injected]
        SelectedMinifigureBinding selectedMinifigureBinding;
        [SerializeField]
        string selectedMinifigureBindingName;
        [Injected]
        StateManager stateManager;
        [SerializeField]
        string stateManagerName;

        [SerializeField, TextArea]
        string activeLayerStateCondition = "Diorama:Navigate";

        /// <summary>
        /// Layer states in the condition are looked up through the state manager. The
        /// non-short-circuit &amp; gives true only when the expression parses as valid and also
        /// evaluates to true, so an invalid condition keeps movement off.
        /// </summary>
        public bool Active => LogicalExpressionParser<LayerState>.EvaluateExpression(activeLayerStateCondition, LayerState.LayerState_ParseFunction, LayerState_EvalFunction, out var isValid) & isValid;
        #endregion

        protected override IEnumerable AwakeEx()
        {
            // The base initialization and the three named service lookups are combined into a
            // single wait before initialization continues.
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out characterMovementInputDelegator, characterMovementInputDelegatorName), GetService(out stateManager, stateManagerName), GetService(out selectedMinifigureBinding, selectedMinifigureBindingName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            characterMovementInputDelegator.Move += CharacterMovementInputDelegator_Move;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            characterMovementInputDelegator.Move -= CharacterMovementInputDelegator_Move;
        }

        void CharacterMovementInputDelegator_Move(Vector2 value, ICharacterController.InputVectorSpace inputVectorSpace)
        {
            // Input is dropped when no minifigure is bound or the condition fails.
            if (!selectedMinifigureBinding.IsBound || !Active) {  return;  }
            // The controller is fetched from the bound object on every event rather than cached,
            // so a change of binding applies on the next input.
            selectedMinifigureBinding.Data.GetComponent<ICharacterController>().SetMoveInput(value, true, inputVectorSpace);
        }

        LogicalExpressionEvalFunctionOutput LayerState_EvalFunction(LayerState arg)
        {
            // Reports both whether the state is set and whether the state manager hit an error
            // looking it up.
            return new LogicalExpressionEvalFunctionOutput() { retValue = stateManager.IsSet(arg, out var isError), wasError = isError };
        }
    }
}
