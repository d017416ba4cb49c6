/*
 * Lets a Rewired player drive a UI Slider while its RewiredSelectable is selected: two button
 * actions nudge the value up or down, and a horizontal axis action moves it in proportion to stick
 * deflection. Input arrives through Rewired event delegates. They are registered on enable and
 * removed on disable with identical arguments, and each handler marks the frame as changed.
 * LateUpdate turns the end of a run of changed frames into one end-drag notification and one
 * performed event, so listeners see a single commit when input stops instead of one per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Rewired;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredSlider : RewiredSelectable
    {
        /// <summary>
        /// Rate in slider value units per second of held input; with 0.5 and a 60 fps frame of
        /// about 0.0167 s, each held frame moves the value by about 0.0083.
        /// </summary>
        [SerializeField]
        private float digitalChangePerSecond = 0.5f;
        [SerializeField]
        private string rewiredButtonAction_Increase = "Right";
        [SerializeField]
        private string rewiredButtonAction_Decrease = "Left";
        [SerializeField, FormerlySerializedAs("rewiredAxisAction")]
        private string analogHorizontalAction = "Horizontal";
        /// <summary>
        /// Full opening angle in degrees. AxisValueChanged accepts stick directions within half of
        /// it on either side of the horizontal.
        /// </summary>
        [SerializeField, Range(45, 180), Tooltip("The allowed cone within an analog input is counted as horizontal input. i.e diagonal input")]
        private int analogHorizontalCone = 90;
        [SerializeField]
        private string analogVerticalAction = "Vertical";

        /// <summary>
        /// Together with changed, lets LateUpdate find the frame on which input stops: changed is
        /// set by the input handlers during the frame, and this keeps the previous frame's value.
        /// </summary>
        private bool lastChanged;
        private bool changed;

        /// <summary>
        /// Optional end-drag receiver on the same GameObject. Without one, LateUpdate sends neither
        /// end-drag nor performed.
        /// </summary>
        private UnityEngine.EventSystems.IEndDragHandler endDragHandler;

        public Slider Slider 
        {
            get { return this.Selectable as Slider; }
        }
        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();
            endDragHandler = GetComponent<UnityEngine.EventSystems.IEndDragHandler>();
        }
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Each action is registered only when its name is set, and OnDisableEx tests the same
            // conditions, so every added delegate is removed with matching arguments.
            if (!string.IsNullOrWhiteSpace(this.rewiredButtonAction_Increase))
            {
                // ButtonPressed fires on every frame the button is held, so the value keeps moving
                // for as long as it is held.
                this.player.AddInputEventDelegate(this.Increase, UpdateLoopType.Update, InputActionEventType.ButtonPressed, this.rewiredButtonAction_Increase);
            }
            if (!string.IsNullOrWhiteSpace(this.rewiredButtonAction_Decrease))
            {
                this.player.AddInputEventDelegate(this.Decrease, UpdateLoopType.Update, InputActionEventType.ButtonPressed, this.rewiredButtonAction_Decrease);
            }
            if (!string.IsNullOrWhiteSpace(this.analogHorizontalAction))
            {
                // AxisActiveOrJustInactive also fires once on the frame the axis returns to zero,
                // which lets AxisValueChanged clear changed.
                this.player.AddInputEventDelegate(this.AxisValueChanged, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, this.analogHorizontalAction);
            }
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            if (!string.IsNullOrWhiteSpace(this.rewiredButtonAction_Increase))
            {
                this.player.RemoveInputEventDelegate(this.Increase, UpdateLoopType.Update, InputActionEventType.ButtonPressed, this.rewiredButtonAction_Increase);
            }
            if (!string.IsNullOrWhiteSpace(this.rewiredButtonAction_Decrease))
            {
                this.player.RemoveInputEventDelegate(this.Decrease, UpdateLoopType.Update, InputActionEventType.ButtonPressed, this.rewiredButtonAction_Decrease);
            }
            if (!string.IsNullOrWhiteSpace(this.analogHorizontalAction))
            {
                this.player.RemoveInputEventDelegate(this.AxisValueChanged, UpdateLoopType.Update, InputActionEventType.AxisActiveOrJustInactive, this.analogHorizontalAction);
            }
        }

        private void Increase(InputActionEventData obj)
        {
            // Input is ignored unless this selectable is selected, so only the selected slider
            // reacts to these actions.
            if (base.Selected)
            {
                // delta time is used as len of press... so on low frame rates big jump possible
                this.Slider.value += Time.deltaTime * this.digitalChangePerSecond;
                changed = true;
            }
        }

        private void Decrease(InputActionEventData obj)
        {
            if (base.Selected)
            {
                this.Slider.value -= Time.deltaTime * this.digitalChangePerSecond;
                changed = true;
            }
        }

        private void AxisValueChanged(InputActionEventData obj)
        {
            if (base.Selected)
            {
                float factor = 0.0f;

                // At 180 degrees the cone check is skipped and every horizontal reading counts.
                if (analogHorizontalCone == 180)
                {
                    factor = obj.GetAxis();
                }
                else
                {
                    // if analog horizontaly
                    Vector2 x = new Vector2(obj.GetAxis(), 0.0f);
                    Vector2 y = player.GetAxis2D(analogHorizontalAction, analogVerticalAction);
                    // Example with the default 90: the half cone is 45 degrees. A stick at (0.5,
                    // 0.5) is exactly 45 degrees off horizontal and moves the slider at 0.5 times
                    // the rate, while (0.4, 0.6) is about 56 degrees off and leaves factor at 0.
                    float cone = (analogHorizontalCone / 2.0f);

                    if (Vector2.Angle(x, y) <= cone)
                    {
                        factor = obj.GetAxis();
                    }
                }
                // delta time is used as len of press... so on low frame rates big jump possible
                this.Slider.value += Time.deltaTime * factor * this.digitalChangePerSecond;
                // call this to reset if stick goes back to 0
                changed = (factor != 0.0f);
            }
        }

        /// <summary>
        /// Runs after the frame's Update-loop input events. Example: input on frames 10 and 11 and
        /// none on 12. On frame 12 changed is false and lastChanged is true, so end-drag and
        /// performed fire once, and later idle frames fire nothing.
        /// </summary>
        private void LateUpdate()
        {
            if ((endDragHandler != null)&& (changed == false) && (lastChanged == true))
            {
                endDragHandler.OnEndDrag(new PointerEventData(EventSystem.current));
                this.InvokePerformed();
            }
            // Because changed is reset here, a handler must set it again every frame for input to
            // count as ongoing.
            lastChanged = this.changed;
            this.changed = false; 
        }
    }
}
