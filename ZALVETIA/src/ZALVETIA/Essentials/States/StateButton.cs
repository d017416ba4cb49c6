/*
 * Button that sets a state on one StateManager layer when clicked, or restores that layer from the
 * manager's stack. While enabled it listens to its layer, and each change re-evaluates whether the
 * button should be disabled and updates an Animator's InContext bool. Interactability goes through
 * an InteractabilityHandler on the Selectable, with this button passed as the requester. After the
 * bool changes, the Selectable's current selection transition is replayed through reflection so
 * the animator reflects the new context.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ZALVETIA.Essentials.States
{
  public class StateButton : CSButton
  {
    private const string AnimatorInContextParameterName = "InContext";

    [Injected]
    protected StateManager stateManager;

    [SerializeField, HideInInspector]
    protected string layer = "";

    [SerializeField, HideInInspector]
    protected string state = "";

    [SerializeField]
    private string stateManagerName = null;

    [SerializeField, FormerlySerializedAs("stateFromStack"), HideInInspector]
    protected bool setFromStack = false;

    [SerializeField, FormerlySerializedAs("addOldLayerToStack"), HideInInspector]
    protected bool pushCurrentStateToStack = false;

    [SerializeField, HideInInspector, Tooltip("Should the Button get disabled when given state is set? Note: Doesn't work when \"Set From Stack\" is checked")]
    protected bool disabledWhenStateSet = false;

    [SerializeField, HideInInspector, Tooltip("If the Animator implements the InContext-Scheme this state will be used to assume if the button should use the _InContext states")]
    protected string inContextState = "";

    [SerializeField, HideInInspector]
    private bool canHandleAnimatorInContextState = true;


    protected InteractabilityHandler interactabilityHandler;
    /// <summary>
    /// DoStateTransition and currentSelectionState are non-public members of Selectable, so both
    /// are looked up once by reflection and shared by every instance.
    /// </summary>
    private static MethodInfo SelectableDoStateTransitionMethod = ReflectionExtensions.GetMethod(typeof(Selectable), "DoStateTransition", false).method;
    private static PropertyInfo SelectableCurrentSelectionStateProperty = ReflectionExtensions.GetProperty(typeof(Selectable), "currentSelectionState", false).property;
    /// <summary>
    /// Reused argument array for DoStateTransition(state, instant): slot 0 is overwritten before
    /// each call, and false asks for a non-instant transition.
    /// </summary>
    private static object[] SelectableDoStateTransitionMethodHelper = new object[] {null, false};
    private Animator animator;

    protected override IEnumerable AwakeEx()
    {
      // Runs base setup and the named StateManager lookup together, and checks the Animator only
      // after both have finished.
      yield return WaitAll(base.AwakeEx(), this.GetService(out stateManager, stateManagerName, false, true, false));
      InitializeAnimatorReference();
    }

    protected override void OnEnableEx()
    {
      base.OnEnableEx();
      // Subscribes to this button's own layer only; every transition there re-runs the
      // interactability and animator-context updates.
      StateManager.AddListener(StateManager_LayerStateChanged, layer.Yield(), stateManager);
    }

    protected override void OnDisableEx()
    {
      base.OnDisableEx();
      StateManager.RemoveListener(StateManager_LayerStateChanged);
      // Reports the button as interactable while disabled, so a block caused by a set state does
      // not remain in place while it no longer listens for changes.
      UpdateInteractability(true);
    }

    protected override void OnServiceChanged()
    {
      base.OnServiceChanged();
      UpdateInteractability();
      UpdateAnimatorContext();
    }

    protected void StateManager_LayerStateChanged(StateManager a, LayerStateTransition _2)
    {
      UpdateInteractability();
      UpdateAnimatorContext();
    }

    protected virtual void UpdateInteractability()
    {
      // With setFromStack there is no fixed target state, so this rule is skipped. Example: with
      // layer "Menu" and state "Options", the button stays non-interactable while Options is set
      // on Menu.
      if(disabledWhenStateSet && !setFromStack)
        UpdateInteractability(!StateManager.IsSet(layer, state, stateManager));
    }

    protected void UpdateInteractability(bool interactable)
    {
      if(interactabilityHandler == null)
      {
        interactabilityHandler = Selectable.GetComponent<InteractabilityHandler>();
        if(interactabilityHandler == null)
          interactabilityHandler = Selectable.gameObject.AddComponent<InteractabilityHandler>();
      }

      interactabilityHandler.SetInteractable(this, interactable);
    }

    private void InitializeAnimatorReference()
    {
      if(animator == null)
      {
        animator = Selectable.GetComponent<Animator>();
        if(animator == null)
          return;

        var parameter = AnimatorHelper.GetParameter(animator, AnimatorInContextParameterName);
        // The Animator is kept only if it has a bool InContext parameter; otherwise the field
        // stays null and UpdateAnimatorContext returns early.
        if(parameter == null || parameter.type != AnimatorControllerParameterType.Bool)
          animator = null;
      }
    }
    protected void UpdateAnimatorContext()
    {
      if(!canHandleAnimatorInContextState || animator == null)
        return;

      using(TordeRelProfiling.Profile("UpdateAnimatorContext"))
      {
        // InContext is true while the layer holds inContextState; the current selection transition
        // is then replayed so the animator enters the matching variant.
        animator.SetBool(AnimatorInContextParameterName, StateManager.IsSet(layer, inContextState, stateManager));
        SelectableDoStateTransitionMethodHelper[0] = SelectableCurrentSelectionStateProperty.GetValue(Selectable);
        SelectableDoStateTransitionMethod.Invoke(Selectable, SelectableDoStateTransitionMethodHelper);
      }
    }

    protected override void OnClicked()
    {
      // Either pops the layer's earlier state from the stack, or sets the configured state and, if
      // pushCurrentStateToStack is set, first pushes the current one so a later stack restore can
      // return to it.
      if(setFromStack)
        stateManager.SetFromStack(layer);
      else
        stateManager.Set(layer, state, pushCurrentStateToStack);
    }
  }
}
