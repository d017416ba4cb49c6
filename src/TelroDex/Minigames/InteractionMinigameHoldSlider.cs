/*
 * Drives a hold-to-fill slider for a progressing interaction minigame from pointer drags or the
 * Rewired "Down" button. The callbacks only set heldDown. Each LateUpdate then moves Value toward
 * the slider position or toward 1 while held, and back toward 0 after release, and writes it back
 * to the slider. Disabling clears the hold and empties both the slider and Value.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TelroDex.Minigames
{
    public class InteractionMinigameHoldSlider : AInputDelegator_Rewired, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        #region UNITY_FIELDS
        [SerializeField]
        Slider slider;
        /// <summary>
        /// While held, values at or above this snap to 1, and they also gate the per-frame Input
        /// call.
        /// </summary>
        [SerializeField]
        float snapThreshold = 0.95f;
        /// <summary>
        /// Per-frame step toward 0 after release, not scaled by time: with 0.8 a full slider goes 1
        /// → 0.2 → 0 in two frames.
        /// </summary>
        [SerializeField]
        float returnSpeed = 0.8f;
        /// <summary>
        /// Per-frame step toward 1 while held with a digital pointer: with 0.2 an empty slider
        /// climbs 0.2, 0.4, 0.6, 0.8, 1.0 over five frames.
        /// </summary>
        [SerializeField]
        float digitalDownSpeed = 0.2f;
        #endregion

        #region VAR
        bool heldDown = false;
        #endregion

        #region INIT_FIELDS
        [Injected]
        ProgressingInteractionMinigame interactionMinigame;
        #endregion

        #region INIT
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                         GetService(out interactionMinigame));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            heldDown = false;

            Register();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            heldDown = false;
            slider.normalizedValue = 0f;
            Value = 0f;
        }

        protected override void _Register()
        {
            base._Register();

            // ButtonPressed fires on each frame the button is down, so the hold is reasserted
            // continuously, while JustReleased ends it once.
            Player.AddInputEventDelegate(HeldDown, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed, "Down");
            Player.AddInputEventDelegate(HeldUp, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "Down");
        }

        protected override void _UnRegister()
        {
            base._UnRegister();

            Player.RemoveInputEventDelegate(HeldDown, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonPressed, "Down");
            Player.RemoveInputEventDelegate(HeldUp, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.ButtonJustReleased, "Down");
        }
        #endregion

        #region CALLBACKS
        public void OnBeginDrag(PointerEventData eventData)
        {
            Held(true);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Held(false);
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            Held(true);
        }

        void HeldDown(Rewired.InputActionEventData obj)
        {
            Held(true);
        }

        void HeldUp(Rewired.InputActionEventData obj)
        {
            Held(false);
        }
        #endregion

        #region FUNC
        internal void Held(bool held)
        {
            heldDown = held;
        }
        #endregion

        #region PROPERTIES
        float _value = 0f;

        public float Value
        {
            get { return _value; }
            set
            {
                // Equal values are ignored, so SetChanged runs only on a real change and not on
                // every frame the value sits still.
                if (_value == value)
                    return;

                _value = value;
                SetChanged();
            }
        }
        #endregion

        #region UNIY_CALLS
        void LateUpdate()
        {
            UpdateDesiredValue();

            // Input(1f) is repeated on every frame the hold stays at the snapped value, not sent
            // once.
            if (heldDown && Value >= snapThreshold)
                interactionMinigame.Input(1f);
        }
        #endregion

        #region INTERNAL
        void UpdateDesiredValue()
        {
            if (heldDown)
            {
                CSDebug.Log(slider.normalizedValue.ToString());

                // Any pointer type other than Digital follows the slider's own dragged position. A
                // digital pointer has no drag, so the value is ramped instead.
                if (SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType != PointerTypeManager.PointerType.Digital)
                    Value = slider.normalizedValue;
                else
                    Value = Mathf.MoveTowards(Value, 1f, digitalDownSpeed);

                if (Value >= snapThreshold)
                    Value = 1f;
            }
            else
                Value = Mathf.MoveTowards(Value, 0f, returnSpeed);

            slider.normalizedValue = Value;
        }
        #endregion
    }
}
