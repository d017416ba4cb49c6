/*
 * Turns a handle moving around the centre of its parent rectangle into rotation input for a bound
 * progressing interaction minigame. Pointer callbacks set heldDown, and Rewired
 * Horizontal/Vertical axis events set axisActive for a single frame. Each active LateUpdate takes
 * a direction from the stick, the first touch or the cursor. It sends the signed angle between the
 * handle's current direction and the new one as a fraction of a turn, then moves the handle onto
 * the circle in the new direction.
 */
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Cursor;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TelroDex.Minigames
{
    public class InteractionMinigameRotate : AInputDelegator_Rewired, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler, IPointerUpHandler, IPointerDownHandler
    {
        #region INIT_FIELDS
        [Injected]
        IBinding<ProgressingInteractionMinigame> interactionMinigameBinding;
        [SerializeField]
        string interactionMinigameBindingName;
        #endregion

        #region VAR
        bool heldDown = false;
        bool axisActive;
        /// <summary>
        /// Screen-space rectangle of the parent: its centre is the pivot, and half its width is the
        /// radius of the handle's circle.
        /// </summary>
        Rect parentScreenRect;

        /// <summary>
        /// True while a pointer holds the handle or an axis event has arrived since the last
        /// LateUpdate.
        /// </summary>
        bool Active => heldDown || axisActive;
        #endregion

        #region UNITE_CALLS
        protected override System.Collections.IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(base.AwakeEx(),
                                                         GetService(out interactionMinigameBinding, interactionMinigameBindingName));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // The parent rectangle is captured first, so the handle can be placed at the top of
            // its circle, directly above the centre.
            parentScreenRect = (transform.parent as RectTransform).ToScreenSpaceRect();
            heldDown = false;
            axisActive = false;

            (transform as RectTransform).position = parentScreenRect.center + Vector2.up * (parentScreenRect.width / 2f);

            Register();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            heldDown = false;
            axisActive = false;
        }

        protected override void _Register()
        {
            base._Register();

            Player.AddInputEventDelegate(AxisActive, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.Axis, "Horizontal");
            Player.AddInputEventDelegate(AxisActive, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.Axis, "Vertical");
        }

        protected override void _UnRegister()
        {
            base._UnRegister();

            Player.RemoveInputEventDelegate(AxisActive, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.Axis, "Horizontal");
            Player.RemoveInputEventDelegate(AxisActive, Rewired.UpdateLoopType.Update, Rewired.InputActionEventType.Axis, "Vertical");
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

        public void OnPointerUp(PointerEventData eventData)
        {
            Held(false);
        }

        /// <summary>
        /// Empty, but the event system only sends begin-drag and end-drag to objects that also
        /// handle drag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Empty, but OnPointerUp is only delivered to objects that also handle pointer down.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        void AxisActive(Rewired.InputActionEventData obj)
        {
            // This flag is cleared again at the end of every LateUpdate, so the stick must keep
            // raising events for rotation to continue.
            axisActive = true;
        }
        #endregion

        #region FUNC
        internal void Held(bool held)
        {
            heldDown = held;
        }
        #endregion

        #region UNITY_CALLS
        void LateUpdate()
        {
            if (Active)
            {
                // Recomputed on each active frame so the pivot follows layout or screen changes.
                parentScreenRect = (transform.parent as RectTransform).ToScreenSpaceRect();

                Vector2 delta = default;

                // Stick input takes precedence over the pointer position when both are present.
                if (axisActive)
                    delta = Player.GetAxis2D("Horizontal", "Vertical").normalized;
                else
                {
                    if (SingletonInitializationBehaviour<PointerTypeManager>.instance.LastPointerType == PointerTypeManager.PointerType.Touch)
                        delta = (CSTouchInput.GetTouch(CSTouchInput.TouchSelector.All, 0).position - parentScreenRect.center).normalized;
                    else
                        delta = (SingletonInitializationBehaviour<CursorPosition>.instance.CursorPosition_SS - parentScreenRect.center).normalized;
                }

                // With zero direction there is no angle to take. axisActive is still cleared
                // before the early return.
                if (delta == Vector2.zero)
                {
                    axisActive = false;
                    return;
                }

                Rect currentRect = (transform as RectTransform).ToScreenSpaceRect();

                // SignedAngle is positive for counter-clockwise turns, so negating it makes
                // clockwise movement positive. With the handle at the top (0, 1) and a new
                // direction of (1, 0), this gives -(-90) = 90, which is sent as 90/360 = 0.25.
                float angleToParent = -Vector2.SignedAngle(currentRect.center - parentScreenRect.center, delta);

                interactionMinigameBinding.Data.Input(angleToParent / 360f);

                (transform as RectTransform).position = parentScreenRect.center + delta * (parentScreenRect.width / 2f);
            }

            axisActive = false;
        }
        #endregion
    }
}
