/*
 * Sets the Animator's "State" integer and "Velocity" float in every LateUpdate, using the
 * character controller on the same object. AwakeEx waits for the state manager and the named
 * skill-config binding, and only then fetches that controller, so LateUpdate does nothing until
 * AwakeEx has finished.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;

using UnityEngine;

namespace TelroDex 
{
 public class MinifigureAnimatorUpdater : InitializationBehaviour 
 {
  [SerializeField] private Animator animator;

  private enum AnimationState 
  { 
   Idling = 1, 
   Walking 
  }

  private ICharacterController characterController;
  [Injected]
  private StateManager stateManager;
  [SerializeField]
  private TelroDex.Skills.SkillConfig hoverSkillConfig;
  [Injected]
  private IBinding<TelroDex.Skills.SkillConfig> currentSkillConfigBinding;
  [SerializeField]
  private string currentSkillConfigBindingName;

  /// <summary>
  /// True only when the "SkillActive" state is "1" and the bound skill config is the serialized
  /// hover config.
  /// </summary>
  bool OnHoverBoard => stateManager.IsSet("SkillActive", "1") && currentSkillConfigBinding.IsBound && currentSkillConfigBinding.Data == hoverSkillConfig;

  protected override System.Collections.IEnumerable AwakeEx() 
  {
   yield return WaitAll(
    base.AwakeEx(), 
    GetService(out stateManager),
    GetService(out currentSkillConfigBinding, currentSkillConfigBindingName));

   characterController = GetComponent<ICharacterController>();
  }

  private void LateUpdate () 
  {
   if (characterController == null)
   {
    return;
   }

   // States above Walking (2) belong to other animations, so they are not replaced with idle or
   // walk.
   if (animator.GetInteger("State") > (int)AnimationState.Walking)
    {
        return;
    }

    // Any nonzero input gives Walking (2) unless the hover skill is active; input while hovering
    // gives Idling (1).
    AnimationState nextAnimationState = characterController.LocalInputDirection.magnitude > 0f && !OnHoverBoard ? AnimationState.Walking : AnimationState.Idling;

   if (!animator.gameObject.activeInHierarchy || !animator.enabled || animator.runtimeAnimatorController == null) 
   {
    return;
   }

   animator.SetInteger("State", (int)nextAnimationState);
   animator.SetFloat("Velocity", characterController.DesiredVelocity.magnitude);
  }
 }
}
