/*
 * Sets one Animator parameter from four string parameters: a PointOfInterest name, the Animator's
 * name, the parameter name, and its value as text. A blank or unknown point name widens the search
 * to all Animators in the scene instead of failing.
 */
using UnityEngine;
using UnityEngine.Playables;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Collections.Generic;
using System.Linq;

namespace TelroDex {
	public class SetAnimatorParameterInstructionHandler : AInstructionHandler {
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context) {
			try {
				string poiName = instruction.parameters[0];

				GameObject gameObject = null;
				
				if (!string.IsNullOrWhiteSpace(poiName)) {
					PointOfInterest poi = Registry<PointOfInterest>.Elements.FirstOrDefault(p => p.Name == poiName);

					if (poi != null) {
						gameObject = poi.gameObject;
					}
				}
				string animatorName = instruction.parameters[1];
				string parameterName = instruction.parameters[2];
				string parameterValue = instruction.parameters[3];

				// With a found point, only Animators under its GameObject are searched. The first
				// exact name match wins.
				Animator animator = (gameObject == null ? (System.Collections.Generic.IEnumerable<Animator>)FindObjectsOfType<Animator>() : GameObjectHelper.FindComponentsRecursive<Animator>(gameObject, false)).FirstOrDefault(p => p.name == animatorName);

				if (animator == null) {
					CSDebug.LogError($"Could not find Animator with name {animatorName}", this);
					return;
				}

				string setParameterError = "";
				// AnimatorHelper reports failure by returning false and passing a message to the
				// callback, which is then logged.
				if (!AnimatorHelper.SetParameter(animator, parameterName, parameterValue, error => setParameterError = error)) {
					CSDebug.LogError(setParameterError, this);
					return;
				}

				request.Result = CallResult.Success;
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
