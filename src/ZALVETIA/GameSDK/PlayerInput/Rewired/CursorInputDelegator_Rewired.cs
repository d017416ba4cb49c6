/*
 * Turns mouse, touch or controller input into cursor movement events for the first Rewired player.
 * On each Rewired input-source update it checks that it is registered and that both cursor actions
 * are enabled. It then reads PointerTypeManager.LastPointerType and raises CursorMoved with either
 * an absolute screen position or a delta. The update subscription lasts from enable to disable,
 * while registration follows registerOnEnable and the base class.
 */
using ZALVETIA.Essentials.CheatGui;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class CursorInputDelegator_Rewired : AInputDelegator_Rewired
    {
        /// <summary>
        /// Only touches that began off the GUI steer the cursor, wherever they are now.
        /// </summary>
        const CSTouchInput.TouchSelector ValidTouchesSelector = CSTouchInput.TouchSelector.StartedNotOverGUI;

        [SerializeField]
        bool registerOnEnable = true;
        [SerializeField]
        AnimationCurve digitalCursorSpeed = new AnimationCurve(new Keyframe(0, 100, 0, 0), new Keyframe(1, 650, 0, 0));
        [SerializeField]
        bool moveCursorOnMultitouch = true;

        [SerializeField]
        string xAction = "CursorHorizontal";
        [SerializeField]
        string yAction = "CursorVertical";

        /// <summary>
        /// Seconds the stick has been held; reset to zero whenever the axes are idle, so
        /// acceleration starts over.
        /// </summary>
        float curControllerMoveTime;

        public bool MoveCursorOnMultitouch { get { return moveCursorOnMultitouch; } }

        public delegate void OnCursorMoved(Vector2 value, bool isDelta);
        public event OnCursorMoved CursorMoved;

        [Injected]
        PointerTypeManager pointerTypeManager;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), GetService(out pointerTypeManager, null, false, true, false));
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            if (registerOnEnable)
            {
                Register();
            }

            ReInput.InputSourceUpdateEvent += this.ReInput_InputSourceUpdateEvent;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            ReInput.InputSourceUpdateEvent -= this.ReInput_InputSourceUpdateEvent;
        }

        private void ReInput_InputSourceUpdateEvent()
        {
            if (!IsRegistered) { return; }

            if 
            (
                !RewiredControllerMapHandler.instance.ActionEnabled(xAction) || 
                !RewiredControllerMapHandler.instance.ActionEnabled(yAction)
            )
            {
                return;
            }

            var pointerType = pointerTypeManager.LastPointerType;
            switch (pointerType)
            {
                case PointerTypeManager.PointerType.MOUSE:
                    {
                        CursorMoved?.Invoke(Input.mousePosition, false);
                        break;
                    }
                case PointerTypeManager.PointerType.TOUCH:
                    {
                        int count = CSTouchInput.GetTouchCount(ValidTouchesSelector);
                        // A single valid touch moves the cursor to its position; three or more
                        // valid touches move nothing.
                        if (count == 1)
                        {
                            CursorMoved?.Invoke(CSTouchInput.GetTouch(ValidTouchesSelector, 0).position, false);
                        }

                        // With two valid touches the cursor goes to their midpoint; for example,
                        // (100,200) and (300,400) give (200,300).
                        if (count == 2 && moveCursorOnMultitouch)
                        {
                            var t1 = CSTouchInput.GetTouch(ValidTouchesSelector, 0).position;
                            var t2 = CSTouchInput.GetTouch(ValidTouchesSelector, 1).position;

                            var mid = (t1 + t2) / 2;

                            CursorMoved?.Invoke(mid, false);
                        }
                        break;
                    }
                case PointerTypeManager.PointerType.CONTROLLER:
                    {
                        var axes = Player.GetAxis2D(xAction, yAction);

                        // An idle stick resets the hold time and returns without raising an event.
                        if (axes.sqrMagnitude <= 0)
                        {
                            curControllerMoveTime = 0;
                            return;
                        }

                        curControllerMoveTime += Time.deltaTime;

                        float scaleDelta = 1f;
                        scaleDelta *= Time.deltaTime;

                        // Example: full right stick held for 0.5 s evaluates the default curve to
                        // 375. At 0.016 s per frame with sensitivity 1, that gives a 6 px delta.
                        var delta = axes * digitalCursorSpeed.Evaluate(curControllerMoveTime) * scaleDelta * Config_GameSDK.ControllerCursorSensitivity;

                        // Speeds are defined for a 1920-pixel-wide screen and scaled to the actual
                        // width, so a 6 px delta becomes 6 / 1920 * 1280 = 4 px on a 1280-pixel
                        // screen.
                        delta = delta / 1920.0f * Screen.width;

                        CursorMoved?.Invoke(delta, true);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }
}
