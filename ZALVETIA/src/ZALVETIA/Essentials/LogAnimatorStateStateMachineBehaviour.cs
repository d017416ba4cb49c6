/*
 * State machine behaviour that logs every enter, update and exit callback of the state it sits on,
 * with the configured label, normalized time and layer index, and the Animator as the log context.
 */
using UnityEngine;
using ZALVETIA.Essentials.Math;

namespace ZALVETIA.Essentials
{
	public class LogAnimatorStateStateMachineBehaviour : StateMachineBehaviour
	{
		[SerializeField]
		string stateName;

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Log("OnStateEnter", animator, stateInfo, layerIndex);
		}

		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Log("OnStateUpdate", animator, stateInfo, layerIndex);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			Log("OnStateExit", animator, stateInfo, layerIndex);
		}

		void Log(string methodName, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// Normalized time counts completed loops in its integer part, so 2.25 means a quarter
			// of the way into the third loop.
			CSDebug.Log(string.Format("{0} {1} normalizedTime: {2} layerIndex: {3}", stateName.Quoted(), methodName, stateInfo.normalizedTime.ToStringG17(), layerIndex), animator);
		}
	}
}
