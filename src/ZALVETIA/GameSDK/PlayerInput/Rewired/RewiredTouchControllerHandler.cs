/*
 * Feeds touch gestures into a Rewired custom controller tagged "TouchController" on player 0 by
 * answering its per-element button and axis polling callbacks. The buttons report whether one, two
 * or three counted touches are down. A short timing window lets fingers that land a moment apart
 * still count as one multi-finger press. The axes report per-call deltas of one-finger position,
 * two-finger midpoint and two-finger distance, plus a gyroscope tilt angle while the last pointer
 * was touch. Delta baselines and press latches live in fields shared between calls. Each delta
 * axis stores -1 while its touch count is not met, so the next valid call only records a baseline.
 */
using Rewired;
using UnityEngine;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredTouchControllerHandler : MonoBehaviour
    {
        /// <summary>
        /// Only touches matched by this selector are counted or read anywhere in this class.
        /// </summary>
        private const CSTouchInput.TouchSelector ValidTouchesSelector = CSTouchInput.TouchSelector.StartedNotOverGUI;

        /// <summary>
        /// Button and axis indices of the "TouchController" custom controller.
        /// </summary>
        private enum ButtonEnum
        {
            SingleFinger,
            TwoFingers,
            ThreeFingers
        }

        /// <summary>
        /// Cast from the axis index Rewired passes to GetAxisValueCallback, so the declaration
        /// order must match the custom controller's axis order; reordering the members remaps the
        /// axes.
        /// </summary>
        private enum AxisEnum
        {
            Vertical_OneFinger,
            Horizontal_OneFinger,
            Vertical_TwoFingers,
            Horizontal_TwoFingers,
            Pitch,
            Pitch_2
        }

        [SerializeField, Tooltip("When true: i.e. One-Finger-Button callback will return true when 2 touches were recognized and 1 is released. When false: One-Finger-Button callback will return false when 2 or more fingers were on screen. This will reset once 0 touches are recogniced.")]
        private bool touchButtonCallbacksOnFingersRelease = true;
        [SerializeField]
        private float maxTimeForMultiFingerTouchDetection = 0.2f;

        /// <summary>
        /// The x and y slots are baselines for two different axes, and each is updated only by its
        /// own case.
        /// </summary>
        private Vector2 lastOneFingerPosition;
        /// <summary>
        /// -1 marks that there is no baseline yet; the next call with two touches stores a value
        /// and returns 0.
        /// </summary>
        private Vector2 lastTwoFingerPosition = new Vector2(-1, -1);
        private float lastTwoFingerPinchDistance = -1.0f;

        /// <summary>
        /// Highest touch count seen since the count last dropped to 0. It lets the buttons tell a
        /// lone touch from one that is left over after a multi-finger touch.
        /// </summary>
        private int maxFingersSinceReset;
        /// <summary>
        /// Holds the Time.timeSinceLevelLoad at which the current touch sequence was first polled,
        /// not an elapsed span; 0 means no sequence is running.
        /// </summary>
        private float timeSinceFirstFingerDown;
        /// <summary>
        /// Frame number recorded together with timeSinceFirstFingerDown, so the window check can
        /// also allow the next frame.
        /// </summary>
        private int firstFingerDownFrameCnt;
        /// <summary>
        /// These latches keep a multi-finger press recognised after the timing window has passed,
        /// as long as the touch count stays the same.
        /// </summary>
        private bool _2FingerPressed = false;
        private bool _3FingerPressed = false;

        private void Awake()
        {
            // Without a matching controller the callbacks are never set, so the touch controller
            // reports no input.
            Player p = ReInput.players.GetPlayer(0);
            var customController = p.controllers.GetControllerWithTag<CustomController>("TouchController");
            if (customController == null)
            {
                Debug.LogError("[RewiredTouchControllerHandler] No CustomController with Tag \"TouchController\" is assigned to Player " + p.name.Quoted());
                return;
            }
            customController.SetButtonUpdateCallback(GetButtonValueCallback);
            customController.SetAxisUpdateCallback(GetAxisValueCallback);
        }

        private void OnDestroy()
        {
            // always turn it off again
            Input.gyro.enabled = false;
        }

        private bool GetButtonValueCallback(int buttonId)
        {
            // Rewired calls this once per button, so the reset and the peak tracking below can run
            // several times per frame; repeating them yields the same state.
            int touchCount = CSTouchInput.GetTouchCount(ValidTouchesSelector);
            if (touchCount == 0)
            {
                timeSinceFirstFingerDown = 0;
                firstFingerDownFrameCnt = 0;
            }

            // Example: touch counts going 1, 2, 1 keep the peak at 2 until the count reaches 0
            // again.
            this.maxFingersSinceReset = (touchCount == 0) ? 0 : Mathf.Max(maxFingersSinceReset, touchCount);
            switch ((ButtonEnum)buttonId)
            {
                case ButtonEnum.SingleFinger:

                    // Every case starts the timing window when none is running, so whichever
                    // button is polled first in a sequence sets it.
                    if (timeSinceFirstFingerDown == 0)
                    {
                        timeSinceFirstFingerDown = Time.timeSinceLevelLoad;
                        firstFingerDownFrameCnt = Time.frameCount;
                    }

                    if (touchCount == 1)
                    {
                        _2FingerPressed = false;
                        _3FingerPressed = false;
                        // Example with touchButtonCallbacksOnFingersRelease false: two fingers
                        // down and then one lifted leaves count 1 and peak 2, so this returns
                        // false until all fingers are lifted. With the option true, the remaining
                        // finger counts at once.
                        return (touchButtonCallbacksOnFingersRelease || (maxFingersSinceReset <= 1));
                    }
                    else
                    {
                        return false;
                    }
                case ButtonEnum.TwoFingers:

                    if (timeSinceFirstFingerDown == 0)
                    {
                        timeSinceFirstFingerDown = Time.timeSinceLevelLoad;
                        firstFingerDownFrameCnt = Time.frameCount;
                    }
                    // Rejects a new two-finger press only when more than one frame and also more
                    // than maxTimeForMultiFingerTouchDetection seconds have passed since the first
                    // finger. Example with 0.2: first finger at 1.00 s and second at 1.15 s is
                    // accepted. A second finger at 1.30 s, several frames later, is rejected and
                    // stays rejected until every finger lifts.
                    if ((!_2FingerPressed) && (firstFingerDownFrameCnt + 1 < Time.frameCount) && (timeSinceFirstFingerDown + maxTimeForMultiFingerTouchDetection < Time.timeSinceLevelLoad))
                    {
                        return false;
                    }

                    if (touchCount == 2)
                    {
                        _2FingerPressed = true;
                        _3FingerPressed = false;
                        return (touchButtonCallbacksOnFingersRelease || (maxFingersSinceReset <= 2));
                    }
                    else
                    {
                        // Leaving exactly two touches clears the latch, so going from two to three
                        // and back to two is judged against the original window again.
                        _2FingerPressed = false;
                        return false;
                    }
                case ButtonEnum.ThreeFingers:
                    
                    if (timeSinceFirstFingerDown == 0)
                    {
                        timeSinceFirstFingerDown = Time.timeSinceLevelLoad;
                        firstFingerDownFrameCnt = Time.frameCount;
                    }
                    // Same window rule as the two-finger case, applied to three touches.
                    if ((!_3FingerPressed) && (firstFingerDownFrameCnt + 1 < Time.frameCount) && (timeSinceFirstFingerDown + maxTimeForMultiFingerTouchDetection < Time.timeSinceLevelLoad))
                    {
                        return false;
                    }

                    if (touchCount == 3)
                    {
                        _2FingerPressed = false;
                        _3FingerPressed = true;
                        return (touchButtonCallbacksOnFingersRelease || (maxFingersSinceReset <= 3));
                    }
                    else
                    {
                        _3FingerPressed = false;
                        return false;
                    }
                default:
                    return false;
            }
        }

        private float GetAxisValueCallback(int axisId)
        {
            // This runs on every axis poll, so the gyroscope is switched off at the first poll
            // after the last pointer stops being touch.
            if (PointerTypeManager.instance.LastPointerType != PointerTypeManager.PointerType.TOUCH && Input.gyro.enabled)
            {
                // always turn it off again. 
                Input.gyro.enabled = false;
            }

            switch ((AxisEnum)axisId)
            {
                case AxisEnum.Vertical_OneFinger:
                    {
                        if (CSTouchInput.GetTouchCount(ValidTouchesSelector) != 1)
                        {
                            // Resets only the x baseline used by this axis; the next one-touch
                            // call records a baseline and returns 0.
                            lastOneFingerPosition.x = -1;
                            return 0.0f;
                        }
                        else
                        {
                            var touch = CSTouchInput.GetTouch(ValidTouchesSelector, 0);
                            // This axis reports the change in the touch's x position between
                            // calls. Example: x going from 300 to 312 returns 12 pixels.
                            var value = touch.position.x;
                            if (lastOneFingerPosition.x < 0)
                            {
                                lastOneFingerPosition.x = value;
                                return 0.0f;
                            }
                            else
                            {
                                var delta = value - lastOneFingerPosition.x;
                                lastOneFingerPosition.x = value;
                                return delta;
                            }
                        }
                    }
                case AxisEnum.Horizontal_OneFinger:
                    {
                        if (CSTouchInput.GetTouchCount(ValidTouchesSelector) != 1)
                        {
                            lastOneFingerPosition.y = -1;
                            return 0.0f;
                        }
                        else
                        {
                            var touch = CSTouchInput.GetTouch(ValidTouchesSelector, 0);
                            // This axis reports the change in the touch's y position between
                            // calls.
                            var value = touch.position.y;
                            if (lastOneFingerPosition.y < 0)
                            {
                                lastOneFingerPosition.y = value;
                                return 0.0f;
                            }
                            else
                            {
                                var delta = value - lastOneFingerPosition.y;
                                lastOneFingerPosition.y = value;
                                return delta;
                            }
                        }
                    }
                case AxisEnum.Vertical_TwoFingers:
                    {
                        if (CSTouchInput.GetTouchCount(ValidTouchesSelector) != 2)
                        {
                            lastTwoFingerPosition.x = -1;
                            return 0.0f;
                        }
                        else
                        {
                            Touch touch0 = CSTouchInput.GetTouch(ValidTouchesSelector, 0);
                            Touch touch1 = CSTouchInput.GetTouch(ValidTouchesSelector, 1);
                            // Midpoint of the two touches. Example: x at 100 and 300 gives 200,
                            // and moving both right by 10 returns 10 on the next call.
                            var value = (touch0.position.x + touch1.position.x) / 2.0f;
                            if (lastTwoFingerPosition.x < 0)
                            {
                                lastTwoFingerPosition.x = value;
                                return 0.0f;
                            }
                            else
                            {
                                var delta = value - lastTwoFingerPosition.x;
                                lastTwoFingerPosition.x = value;
                                return delta;
                            }
                        }
                    }
                case AxisEnum.Horizontal_TwoFingers:
                    {
                        if (CSTouchInput.GetTouchCount(ValidTouchesSelector) != 2)
                        {
                            lastTwoFingerPosition.y = -1;
                            return 0.0f;
                        }
                        else
                        {
                            Touch touch0 = CSTouchInput.GetTouch(ValidTouchesSelector, 0);
                            Touch touch1 = CSTouchInput.GetTouch(ValidTouchesSelector, 1);
                            var value = (touch0.position.y + touch1.position.y) / 2.0f;
                            if (lastTwoFingerPosition.y < 0)
                            {
                                lastTwoFingerPosition.y = value;
                                return 0.0f;
                            }
                            else
                            {
                                var delta = value - lastTwoFingerPosition.y;
                                lastTwoFingerPosition.y = value;
                                return delta;
                            }
                        }
                    }
                case AxisEnum.Pitch:
                    {
                        if (CSTouchInput.GetTouchCount(ValidTouchesSelector) != 2)
                        {
                            lastTwoFingerPinchDistance = -1;
                            return 0.0f;
                        }
                        else
                        {
                            Touch touch0 = CSTouchInput.GetTouch(ValidTouchesSelector, 0);
                            Touch touch1 = CSTouchInput.GetTouch(ValidTouchesSelector, 1);
                            // Distance between the two touches. Example: spreading them from 150
                            // to 180 pixels apart returns 30, and pinching them together returns a
                            // negative value.
                            var value = Vector2.Distance(touch0.position, touch1.position);
                            if (lastTwoFingerPinchDistance < 0)
                            {
                                lastTwoFingerPinchDistance = value;
                                return 0.0f;
                            }
                            else
                            {
                                var delta = value - lastTwoFingerPinchDistance;
                                lastTwoFingerPinchDistance = value;
                                return delta;
                            }
                        }
                    }
                case AxisEnum.Pitch_2:
                    {
                        if (PointerTypeManager.instance.LastPointerType == PointerTypeManager.PointerType.TOUCH)
                        {
                            // Enabling on each poll keeps the gyroscope running while touch is the
                            // last pointer; the check at the top of the method turns it off
                            // otherwise.
                            Input.gyro.enabled = true;
                            Vector3 up = (Input.gyro.enabled) ? Input.gyro.attitude * Vector3.up : Quaternion.identity * Vector3.up;
                            // Rotates world up by the device attitude and drops the part along the
                            // x axis. It returns the signed angle in degrees, between -180 and
                            // 180, from world up around the x axis.
                            return Vector3.SignedAngle(Vector3.up, Vector3.ProjectOnPlane(up, Vector3.right), Vector3.right);
                        }
                        else
                        {
                            return 0.0f;
                        }
                    }
                default:
                    return 0;
            }
        }
    }
}
