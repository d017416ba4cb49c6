/*
 * Tracks which kind of pointer (touch, mouse, controller or XR) was used last and keeps the
 * hardware cursor in step with it. The LastPointerType setter drops mouse reports that closely
 * follow a touch and clears the hover highlight when leaving mouse. It then calls SetChanged and
 * raises OnInputTypeChanged. LateUpdate shows and unlocks the cursor only for mouse input or in
 * the editor, and GetScreenOffsetTolerance sizes hit tolerances from the current type.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALVETIA.Essentials.CheatGui;

namespace ZALVETIA.GameSDK.PlayerInput
{
    using Cursor = UnityEngine.Cursor;
    public class PointerTypeManager : SingletonInitializationBehaviour<PointerTypeManager>
    {
        /// <summary>
        /// The aliases share the numeric values of the main entries; for example, Pad, Gamepad and
        /// Digital all equal CONTROLLER in comparisons and lists.
        /// </summary>
        public enum PointerType
        {
            TOUCH = 0,
            MOUSE = 1,
            CONTROLLER = 2,
            XR = 3,

            // Other names callers use.
            Touch = TOUCH, Mouse = MOUSE, Controller = CONTROLLER, Pad = CONTROLLER, Gamepad = CONTROLLER, Digital = CONTROLLER,
        }

        [CheatGuiDisplayable(false, true, true)]
        public PointerType LastPointerType
        {
            get { return _lastPointerType; }
            set
            {
                // Setting TOUCH while touches are active stamps the time that the mouse filter
                // below checks.
                if (value == PointerType.TOUCH && CSTouchInput.GetTouchCount() > 0)
                {
                    lastTouchInputTime = Time.realtimeSinceStartup;
                }

                // A MOUSE request within 0.5 s of the last touch stamp is ignored. Example: with a
                // stamp at 10.0 s, a request at 10.3 s tests 10.0 >= 9.8 and is dropped, while one
                // at 10.6 s tests 10.0 >= 10.1 and goes through.
                if (value == PointerType.MOUSE && lastTouchInputTime >= Time.realtimeSinceStartup - 0.5f)
                {
                    return;
                }

                // Repeated values stop here, so the log, the dehighlight and the notifications
                // happen only on a real switch.
                if (_lastPointerType == value) { return; }

                if (logPointerTypeSwitches)
                {
                    Debug.LogFormat("[PointerTypeManager] Switch last pointer type from {0} to {1}", _lastPointerType.ToString(), value.ToString());
                }

                // Leaving mouse clears the hover highlight under the mouse position.
                if (_lastPointerType == PointerType.MOUSE)
                {
                    DehighlightSelectable();
                }

                _lastPointerType = value;

                SetChanged();

                OnInputTypeChanged?.Invoke();
            }
        }

        public event System.Action OnInputTypeChanged;

        /// <summary>
        /// Static, so the value is shared by all instances, while lastTouchInputTime belongs to
        /// each instance.
        /// </summary>
        static PointerType _lastPointerType = PlatformDefaultPointerType;

        [SerializeField]
        bool logPointerTypeSwitches;
        /// <summary>
        /// Starts far in the past, so the mouse filter lets everything through until a touch has
        /// been recorded.
        /// </summary>
        private float lastTouchInputTime = -999;

        List<RaycastResult> raycastHelper = new List<RaycastResult>();

        private static PointerType PlatformDefaultPointerType
        {
            get
            {
                return PointerType.MOUSE;
            }
        }

        /// <summary>
        /// Hides and locks the cursor at startup; LateUpdate then sets both every frame.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void HandleCursor()
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        void LateUpdate()
        {
            // Only a change in visibility triggers the dehighlight, while the lock state below is
            // assigned every frame. The force-unlock setting can leave the cursor unlocked but
            // hidden.
            var visible = Application.isEditor || (LastPointerType == PointerType.MOUSE && Config_Essentials.MouseHardwareCursorVisibility);
            if (Cursor.visible != visible)
            {
                Cursor.visible = visible;
                if (!visible)
                {
                    DehighlightSelectable();
                }
            }

            visible |= Config_Essentials.MouseHardwareCursorForceUnlockedEval;
            Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
        }

        /// <summary>
        /// Raycasts at the mouse position and sends pointer-exit to the Button, or failing that the
        /// Selectable, in the parents of the first valid hit. Hits after the first valid one are
        /// never examined.
        /// </summary>
        void DehighlightSelectable()
        {
            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = Input.mousePosition;

            EventSystem.current.RaycastAll(pointerEventData, raycastHelper);

            for (int i = 0; i < raycastHelper.Count; i++)
            {
                var curr = raycastHelper[i];

                if (curr.isValid)
                {
                    var button = curr.gameObject.GetComponentInParent<Button>();
                    if (button != null)
                    {
                        button.OnPointerExit(pointerEventData);
                        return;
                    }

                    var selectable = curr.gameObject.GetComponentInParent<Selectable>();
                    if (selectable != null)
                    {
                        selectable.OnPointerExit(pointerEventData);
                    }

                    return;
                }
            }
        }

        // This method is for input fields e.g. we don't want to miss after touch screen after half a finger size.
        // For mouse and controller input, a people may require more accurancy, which we solve with nuch higher precision.
        public static float GetScreenOffsetTolerance(float touchOffset_CM, float cursorOffset_percentScreenWidth, float minPixels = 10)
        {
            // Non-touch tolerance scales with screen width: 0.02 on a 1920-pixel screen gives 38.4
            // px. Touch tolerance uses physical size: 0.5 cm at 60 dots per cm gives 30 px. Either
            // result is raised to at least minPixels.
            if (instance.LastPointerType != PointerType.TOUCH)
            {
                return Mathf.Max(cursorOffset_percentScreenWidth * Screen.width, minPixels);
            }
            else
            {
                return Mathf.Max(touchOffset_CM * ScreenDimension.GetDotsPerCentimeter(), minPixels);
            }           
        }
    }
}
