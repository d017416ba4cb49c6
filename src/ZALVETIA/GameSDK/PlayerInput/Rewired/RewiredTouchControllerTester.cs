/*
 * Diagnostic component that logs Rewired input. It registers delegates for the BuildSwipe, Toggle
 * and DeleteTap actions and logs each event when logButtons is set. On each frame with logAxis
 * set, it logs mouse button states and any non-zero cursor, scroll and Zoom deltas. Every line
 * starts with Time.frameCount so that events from the same frame can be matched up.
 */
using UnityEngine;
using Rewired;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredTouchControllerTester : AInputDelegator_Rewired
    {
        [SerializeField]
        private bool logAxis;
        [SerializeField]
        private bool logButtons;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            this.Register();
        }

        /// <summary>
        /// Build and EndBuild share the BuildSwipe action, one on the press frame and one on the
        /// release frame.
        /// </summary>
        protected override void _Register()
        {
            this.Player.AddInputEventDelegate(this.Build, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "BuildSwipe");
            this.Player.AddInputEventDelegate(this.EndBuild, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "BuildSwipe");
            this.Player.AddInputEventDelegate(this.Toggle, UpdateLoopType.Update, InputActionEventType.MultiButtonJustPressed, "Toggle", 0.0f, 0.3f);
            this.Player.AddInputEventDelegate(this.Delete, UpdateLoopType.Update, InputActionEventType.ButtonDoublePressed, "DeleteTap");
        }

        /// <summary>
        /// Mirrors _Register with the same callbacks, update loop, event types and action names so
        /// each delegate can be matched for removal.
        /// </summary>
        protected override void _UnRegister()
        {
            this.Player.RemoveInputEventDelegate(this.Build, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed, "BuildSwipe");
            this.Player.RemoveInputEventDelegate(this.EndBuild, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased, "BuildSwipe");
            this.Player.RemoveInputEventDelegate(this.Toggle, UpdateLoopType.Update, InputActionEventType.MultiButtonJustPressed, "Toggle");
            this.Player.RemoveInputEventDelegate(this.Delete, UpdateLoopType.Update, InputActionEventType.ButtonDoublePressed, "DeleteTap");
        }

        private void Build(InputActionEventData i)
        {
            // The delegates stay registered while logging is off; this flag only suppresses the
            // output.
            if (this.logButtons)
            {
                Debug.Log(string.Format("{0}: Build pressed", Time.frameCount));
            }
        }

        private void EndBuild(InputActionEventData i)
        {
            if (this.logButtons)
            {
                Debug.Log(string.Format("{0}: Build released", Time.frameCount));
            }
        }

        private void Toggle(InputActionEventData i)
        {
            if (this.logButtons)
            {
                Debug.Log(string.Format("{0}: Toogle", Time.frameCount));
            }
        }

        private void Delete(InputActionEventData i)
        {
            if (this.logButtons)
            {
                Debug.Log(string.Format("{0}: Delete", Time.frameCount));
            }
        }

        private void Update()
        {
            // Returns before any axis is read, so nothing is logged while logAxis is off.
            if (!logAxis)
            {
                return;
            }
            // Logged on every frame without a change check, unlike the deltas below.
            Debug.Log(string.Format("{0} -- {1} -- {2}", Input.GetMouseButton(0), Input.GetMouseButton(1), Input.GetMouseButton(2)));

            // GetAxisDelta gives the change in each action's value since the previous frame. The
            // pair is logged only when it is not all zero, formatted to two decimals.
            Vector2 pointerDelta = new Vector2(this.Player.GetAxisDelta("CursorHorizontal"), this.Player.GetAxisDelta("CursorVertical"));
            if (pointerDelta != Vector2.zero)
            {
                Debug.Log(string.Format("{0}: MoveDelta {1}", Time.frameCount, pointerDelta.ToString("0.00")));
            }

            Vector2 scrollDelta = new Vector2(this.Player.GetAxisDelta("ScrollHorizontal"), this.Player.GetAxisDelta("ScrollVertical"));
            if (scrollDelta != Vector2.zero)
            {
                Debug.Log(string.Format("{0}: ScrollDelta {1}", Time.frameCount, scrollDelta.ToString("0.00")));
            }

            // The Zoom action is logged under the label PinchDelta.
            float pitchDelta = this.Player.GetAxisDelta("Zoom");
            if (pitchDelta != 0)
            {
                Debug.Log(string.Format("{0}: PinchDelta {1}", Time.frameCount, pitchDelta.ToString("0.00")));
            }
        }
    }
}
