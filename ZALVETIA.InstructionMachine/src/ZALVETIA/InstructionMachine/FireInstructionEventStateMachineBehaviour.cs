/*
 * An Animator state behaviour that fires a named instruction event on state enter, update or exit,
 * depending on which callbacks are switched on in the configuration.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.InstructionMachine
{
	public class FireInstructionEventStateMachineBehaviour : StateMachineBehaviour
	{
		[SerializeField, Tooltip("Name of the instruction event.")] string eventName;
		[SerializeField] StateMachineBehaviourCallbackConfiguration callbacks;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (!callbacks.OnStateEnter) return;
			InstructionMachine.FireInstructionEvent(eventName);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// When enabled, this fires on every state update while the state is active, not only
			// once.
			if (!callbacks.OnStateUpdate) return;
			InstructionMachine.FireInstructionEvent(eventName);
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (!callbacks.OnStateExit) return;
			InstructionMachine.FireInstructionEvent(eventName);
		}
	}
}
