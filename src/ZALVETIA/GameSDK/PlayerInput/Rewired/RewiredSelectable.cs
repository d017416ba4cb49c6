/*
 * Links a Unity UI Selectable with Rewired input. Depending on the handling flags, it listens for
 * presses of a named action on player 0, registers with a navigator that can select it, or both.
 * The base focus-stack checker drives Activate and DeActivate, which add and remove the input
 * delegates and the navigator registration. Pressed and Release pair up presses and forward them
 * to the virtual _Pressed and _Released that subclasses override. With handleInteractability set,
 * it drives an InteractabilityHandler from its own state and the controller map handler, and after
 * touch input it resets a stuck Highlighted state through reflection.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredSelectable : InputFocusStackChecker, IPointerEnterHandler
    {
        /// <summary>
        /// Reflection handles to non-public Selectable members, looked up once per type load and
        /// shared by all instances.
        /// </summary>
        private static PropertyInfo CurrentSelectionStateProperty = 
            ReflectionExtensions.GetProperty(typeof(Selectable), "currentSelectionState", false).property;
        private static PropertyInfo IsPointerInsideProperty = 
            ReflectionExtensions.GetProperty(typeof(Selectable), "isPointerInside", false).property;
        private static MethodInfo DoStateTransitionMethod = 
            ReflectionExtensions.GetMethod(typeof(Selectable), "DoStateTransition", false).method;

        // Selectable.SelectionState is not accessible from here, so its values are used directly.
        private const int SelectionStateNormal = 0;
        private const int SelectionStateHighlighted = 1;
        
        /// <summary>
        /// Flags combine, for example ListenOnAction with Navigateable gives 3, meaning both input
        /// paths are used.
        /// </summary>
        [Flags]
        public enum HandlingEnum
        {
            ListenOnAction = 1,
            Navigateable = 1 << 1,
            
            [Tooltip("Normally this is NOT used in combination with ListenOnAction but as replacement")]
            DummyAction = 1 << 2,
        }
        
        [SerializeField]
        protected HandlingEnum _handling = HandlingEnum.ListenOnAction;
        [SerializeField]
        [Tooltip("Set UI Components interactable = false when not performable - useful to prevent touch button press when not prevented in any other way")] 
        private bool handleInteractability = false;
        [SerializeField]
        protected string _action;
        [SerializeField]
        protected bool autoPerformOnSelect;

        [SerializeField] 
        private Transform focusObjectPositionOverride;
        [SerializeField]
        private int _autoSelectPriority;

        public event Action<RewiredSelectable> Performed;

        protected void InvokePerformed()
        {
            Performed?.Invoke(this);
            
            FixTouchPerform();
        }

        public HandlingEnum Handling => _handling;
        public string Action => _action;
        public int AutoSelectPriority => _autoSelectPriority;
        public Vector2 GetPosition_SS(Camera worldCamera)
        {
            return TransformHelpers.GetPosition_SS(focusObjectPositionOverride == null ? transform : focusObjectPositionOverride, worldCamera);
        }

        public Vector3 GetPosition_WS(Camera worldCamera)
        {
            return TransformHelpers.GetPosition_WS(focusObjectPositionOverride == null ? transform : focusObjectPositionOverride, worldCamera);
        }

        public Selectable Selectable { get; private set; }
        public bool Performable => Active && Interactable;
        /// <summary>
        /// Like Interactable but without Selectable.IsInteractable(), so the result does not depend
        /// on the Selectable's current interactable state.
        /// </summary>
        private bool PerformableWhenInteractable => Active && Selectable != null && Selectable.gameObject.activeInHierarchy && Selectable.enabled;
        private bool Interactable => 
            Selectable != null && Selectable.gameObject.activeInHierarchy && Selectable.enabled && Selectable.IsInteractable();
        
        /// <summary>
        /// Last seen value of Interactable, compared in Update to detect changes.
        /// </summary>
        private bool lastInteractable;
        
        protected Player player;
        
        [Injected]
        protected IRewiredSelectablesNavigator selectablesNavigator;
        [SerializeField]
        private string selectablesNavigatorName;
        bool interactableCheckRegistered;
        
        private InteractabilityHandler interactabilityHandler;

        /// <summary>
        /// False when no navigator was injected.
        /// </summary>
        internal bool Selected => selectablesNavigator?.SelectedSelectable == this;

        
        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            if (ReInput.players != null)
            {
                // Only player 0 is ever listened to; player stays null if ReInput has no players
                // object.
                player = ReInput.players.GetPlayer(0);
            }

            // Searches this object and its parents, so the component can sit below the UI element
            // it drives.
            Selectable = GetComponentInParent<Selectable>();
            
            if (Handling.HasFlag(HandlingEnum.Navigateable))
            {
                // A navigator is only resolved for Navigateable selectables; other modes never
                // touch selectablesNavigator.
                yield return InitializationBehaviour.WaitAll(GetService(out selectablesNavigator, name: selectablesNavigatorName));
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Seeded here so Update does not report a change on the first frame after enabling.
            lastInteractable = Interactable;

            if (handleInteractability)
            {
                SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ControllerMapChanged +=
                    UpdateInteractableState;
                
                UpdateInteractableState();
                // Records the subscription so OnDisableEx removes only what was actually added.
                interactableCheckRegistered = true;
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            if (interactableCheckRegistered)
            {
                interactableCheckRegistered = false;

                if (SingletonInitializationBehaviour<RewiredControllerMapHandler>.DoesSingletonInstanceExist())
                {
                    SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ControllerMapChanged -=
                        UpdateInteractableState;
                }

                if (interactabilityHandler != null)
                {
                    // Reports this selectable as interactable again, so a disabled component does
                    // not keep its Selectable blocked.
                    interactabilityHandler.SetInteractable(this, true);
                }
            }
            
            // Ends any press in progress, so subclasses receive _Released instead of staying
            // pressed after disable.
            Release();
        }

        private void Update()
        {
            bool interactable = Interactable;
            // SetChanged is called only on transitions, not every frame.
            if (lastInteractable != interactable)
            {
                lastInteractable = interactable;
                SetChanged();
            }
        }

        private void UpdateInteractableState()
        {
            if (Selectable == null)
            {
                CSDebug.LogError("Selectable is null", this);
                return;
            }

            // The handler is looked up or added on the Selectable's GameObject once and then
            // cached.
            if (interactabilityHandler == null)
            {
                interactabilityHandler = Selectable.GetComponent<InteractabilityHandler>();
                if (interactabilityHandler == null)
                {
                    interactabilityHandler = Selectable.gameObject.AddComponent<InteractabilityHandler>();
                }
            }
            
            bool interactable = GetIsInteractable();
            
            interactabilityHandler.SetInteractable(this, interactable);

            if (!interactable)
            {
                // Ends any press in progress when the element becomes non-interactable.
                Release();
            }
        }

        protected virtual bool GetIsInteractable()
        {
            // && binds tighter than ||, so Navigateable selectables ignore the action's enabled
            // state. All others also need the handler instance to exist and the action to be
            // enabled; for example, a non-navigable button whose action was disabled turns
            // non-interactable.
            return PerformableWhenInteractable && 
                   (Handling.HasFlag(HandlingEnum.Navigateable) || SingletonInitializationBehaviour<RewiredControllerMapHandler>.DoesSingletonInstanceExist() &&
                    SingletonInitializationBehaviour<RewiredControllerMapHandler>.instance.ActionEnabled(_action)
                   );
        }

        internal void Select()
        {
            // Auto-perform calls _Pressed and _Released directly with autoPerformed true,
            // bypassing Pressed and Release, so the pressed flag and the activation-frame check
            // are not involved.
            if (Handling.HasFlag(HandlingEnum.Navigateable) && Selected && autoPerformOnSelect && Performable)
            {
                _Pressed(true);
                _Released(true);
            }
        }

        protected override void Activate()
        {
            // Recorded so Pressed ignores input in the activation frame.
            activationFrame = Time.frameCount;
            if (Handling.HasFlag(HandlingEnum.ListenOnAction))
            {
                // Delegates fire on the Update loop for the just-pressed and just-released edges
                // of _action only.
                player.AddInputEventDelegate(PerformActionPressed, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, _action);
                player.AddInputEventDelegate(PerformActionReleased, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, _action);
            }
            if (Handling.HasFlag(HandlingEnum.Navigateable))
            {
                selectablesNavigator.Register(this);
            }
            if (handleInteractability)
            {
                UpdateInteractableState();
            }
        }

        protected override void DeActivate()
        {
            if (Handling.HasFlag(HandlingEnum.ListenOnAction) && player != null)
            {
                player.RemoveInputEventDelegate(PerformActionPressed, UpdateLoopType.Update, _action);
                player.RemoveInputEventDelegate(PerformActionReleased, UpdateLoopType.Update, _action);
            }

            if (_handling.HasFlag(HandlingEnum.Navigateable))
            {
                // Mirrors the registration in Activate for Navigateable selectables.
                selectablesNavigator.Unregister(this);
            }

            if (handleInteractability)
            {
                UpdateInteractableState();
            }
        }

        public virtual Vector2 HighlightSize => Vector2.zero;

        private int activationFrame = -1;

        #region player input handling

        private void PerformActionPressed(InputActionEventData obj)
        {
            // Checked again because the handling flags can differ from when the delegate was
            // added.
            if (!Handling.HasFlag(HandlingEnum.ListenOnAction))
            {
                return;                
            }

            Pressed();
        }

        private void PerformActionReleased(InputActionEventData obj)
        {
            Release();
        }

        /// <summary>
        /// Pairs presses with releases, so _Released runs only after a press that got through
        /// Pressed.
        /// </summary>
        private bool pressed = false;

        public void Pressed()
        {
            // For example, if activated in frame 100, a press in frame 100 is dropped and one in
            // frame 101 is accepted.
            if (activationFrame == Time.frameCount)
            {
                return;
            }
            if (!Performable)
            {
                return;
            }

            pressed = true;
            _Pressed(false);
        }

        public void Release()
        {
            if (!pressed)
            {
                return;
            }
            pressed = false;
            _Released(false);
        }

        protected virtual void _Pressed(bool autoPerformed)
        {
        }

        protected virtual void _Released(bool autoPerformed)
        {
        }

        #endregion

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The highlight reset runs only when the last pointer was touch.
            if (SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType == PointerTypeManager.PointerType.TOUCH)
            {
                FixTouchPerform();
            }
        }

        private async void FixTouchPerform()
        {
            // Fix bug: After Performed, just a single Touch on the Button and it will be released when UGUI's change selection state to Highlighted.
            await Task.Yield();

            // Runs after awaiting Task.Yield, outside the current call. If the Selectable is
            // Highlighted, pointer-inside is cleared and it transitions instantly to Normal, the
            // true argument being DoStateTransition's instant flag.
            if ((int)CurrentSelectionStateProperty.GetValue(Selectable) == SelectionStateHighlighted)
            {
                IsPointerInsideProperty.SetValue(Selectable, false);
                DoStateTransitionMethod.Invoke(Selectable, new object[] { SelectionStateNormal, true });
            }
        }
    }
}
