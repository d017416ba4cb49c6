/*
 * Starts a named state on a named Animator, found by scanning the scene's Animators for an exact
 * object name match. Parameter 0 is the Animator's name and parameter 1 is the state's name.
 */
using UnityEngine;
using UnityEngine.Playables;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using System.Linq;

namespace TelroDex {
	public class PlayAnimationInstructionHandler : AInstructionHandler {
		protected override void Execute(Instruction instruction, InstructionMachine.Request_Instruction request, InstructionMachine.ExecutionContext context) {
			try {
				string animatorName = instruction.parameters[0];
				string animationName = instruction.parameters[1];

				Animator animator = FindObjectsOfType<Animator>().FirstOrDefault(p => p.name == animatorName);

				if (animator == null) {
					Debug.LogError($"Could not find Animator with name {animatorName}", this);
					return;
				}

				// Each layer that holds the state is started. Layers without it only log a
				// warning, so the request succeeds even when no layer has the state.
				for (int layerIndex = 0; layerIndex < animator.layerCount; layerIndex++) {
					var currentLayerName = animator.GetLayerName(layerIndex);
					var hash = Animator.StringToHash(animationName);
					if (!animator.HasState(layerIndex, hash)) {
						Debug.LogWarning("Can not find animator state \"" + animationName + "\" in layer \"" + currentLayerName + "\"!", this);
						continue;
					}

					// A layer named NoBlending jumps straight to the state, while every other
					// layer blends over 0.5 seconds.
					if (currentLayerName == "NoBlending") {
						animator.PlayInFixedTime(animationName, layerIndex);
					} else {
						animator.CrossFadeInFixedTime(animationName, 0.5f, layerIndex);
					}
				}

				request.Result = CallResult.Success;
			} finally {
				if(request.Result == CallResult.Undefined) request.Result = CallResult.Failure;
			}
		}
	}
}
