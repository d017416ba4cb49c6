/*
 * State machine behaviour that sets one Animator parameter from a name and string value set in the
 * inspector, on whichever of the enter, update and exit callbacks are switched on in its
 * StateMachineBehaviourCallbackConfiguration. The text is parsed by AnimatorHelper.SetParameter
 * according to the parameter's type, and a missing parameter or bad text is logged as an error
 * with this behaviour as context.
 */
using System;
using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class SetAnimatorParameterStateMachineBehaviour : StateMachineBehaviour
	{
		[SerializeField]
		[Tooltip("Name of the Animator parameter.")]
		string parameterName;

		/// <summary>
		/// Read according to the parameter's type: "0.5" for a Float, "3" for an Int, "true" or
		/// "false" for a Bool, and for a Trigger "true" fires it while "false" resets it.
		/// </summary>
		[SerializeField]
		[Tooltip("Value of the Animator parameter.")]
		string parameterValue;

		[SerializeField]
		StateMachineBehaviourCallbackConfiguration callbacks;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(!callbacks.OnStateEnter)
			{
				return;
			}
			SetParameter(animator);
		}

		/// <summary>
		/// When switched on, this sets the parameter on every frame the state is active.
		/// </summary>
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(!callbacks.OnStateUpdate)
			{
				return;
			}
			SetParameter(animator);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(!callbacks.OnStateExit)
			{
				return;
			}
			SetParameter(animator);
		}

		void SetParameter(Animator animator)
		{
			string setParameterError = "";
			// The lambda keeps the failure reason, which is logged only when the call returns
			// false.
			if(!animator.SetParameter(parameterName, parameterValue, (string error) => setParameterError = error))
			{
				CSDebug.LogError(setParameterError, this);
			}
		}
	}

	/// <summary>
	/// Serializable so it shows as a nested group in the inspector; every flag starts false, so
	/// nothing is set until one is switched on.
	/// </summary>
	[Serializable]
	public class StateMachineBehaviourCallbackConfiguration
	{
		[SerializeField]
		[Tooltip("OnStateEnter is called when a transition starts and the state machine starts to evaluate this state")]
		bool onStateEnter;

		[SerializeField]
		[Tooltip("OnStateUpdate is called on each Update frame between OnStateEnter and OnStateExit callbacks")]
		bool onStateUpdate;

		[SerializeField]
		[Tooltip("OnStateExit is called when a transition ends and the state machine finishes evaluating this state")]
		bool onStateExit;

		public bool OnStateEnter { get { return onStateEnter; } }
		public bool OnStateUpdate { get { return onStateUpdate; } }
		public bool OnStateExit { get { return onStateExit; } }
	}
}
