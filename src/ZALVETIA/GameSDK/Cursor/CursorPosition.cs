/*
 * Keeps the single screen-space cursor position. Raw input from the cursor input delegator goes
 * through UpdatePosition. There it passes through the registered manipulators in descending
 * priority before it is stored. Each stored change raises CursorPositionChanged_SS with the delta.
 * CursorPositionSnapper listens to that event and turns it into a snapped world position.
 * Switching to a controller re-centres the cursor.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.GameSDK.PlayerInput.Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace ZALVETIA.GameSDK.Cursor
{
    public class CursorPosition : SingletonInitializationBehaviour<CursorPosition>
    {
        public delegate void OnCursorPositionChanged_SS(Vector2 delta_SS);

        /// <summary>
        /// The argument is the movement since the last value, not the new absolute position.
        /// </summary>
        public event OnCursorPositionChanged_SS CursorPositionChanged_SS;

        Vector2 _cursorPosition_SS;
        public Vector2 CursorPosition_SS
        {
            get { return _cursorPosition_SS; }
            // Setting the same value does nothing, so listeners only hear real movement.
            private set
            {
                if (_cursorPosition_SS == value)
                {
                    return;
                }

                Vector2 oldCursorPosition_SS = _cursorPosition_SS;
                _cursorPosition_SS = value;

                CursorPositionChanged_SS?.Invoke(_cursorPosition_SS - oldCursorPosition_SS);
            }
        }

        List<ICursorPositionManipulator> positionManipulators = new List<ICursorPositionManipulator>();

        [Injected] CursorInputDelegator_Rewired cursorInputDelegator = default;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out cursorInputDelegator, logErrorWhenNotFound: false));

            // Written to the backing field, so no change event fires at start-up. The integer
            // division drops half pixels: a width of 1921 gives x = 960.
            _cursorPosition_SS = new Vector2(Screen.width / 2, Screen.height / 2);

            // Subscribed once here rather than in OnEnableEx, so a disabled cursor still
            // re-centres. The matching removal is in OnDestroyEx.
            PointerTypeManager.instance.OnInputTypeChanged += Instance_OnInputTypeChanged;
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            cursorInputDelegator.CursorMoved += UpdatePosition;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            cursorInputDelegator.CursorMoved -= UpdatePosition;
        }

        /// <summary>
        /// Duplicates are ignored. The list is re-sorted high to low after each add, so priorities
        /// 5, 0 and 10 run in the order 10, 5, 0.
        /// </summary>
        internal void RegisterPositionManipulator(ACursorPositionManipulator manipulator)
        {
            if (!positionManipulators.Contains(manipulator))
            {
                positionManipulators.Add(manipulator);

                positionManipulators.Sort((ICursorPositionManipulator x, ICursorPositionManipulator y) =>
                {
                    return y.Priority.CompareTo(x.Priority);
                });
            }
        }

        internal void UnRegisterPositionManipulator(ACursorPositionManipulator manipulator)
        {
            _ = positionManipulators.Remove(manipulator);
        }

        void Instance_OnInputTypeChanged()
        {
            PointerTypeManager pointerTypeManager = PointerTypeManager.instance;

            // Only a switch to controller moves the cursor. The centre goes through
            // UpdatePosition, so manipulators still apply.
            if (pointerTypeManager.LastPointerType == PointerTypeManager.PointerType.CONTROLLER)
            {
                UpdatePosition(new Vector2(Screen.width / 2, Screen.height / 2), false);
            }
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();

            // The pointer manager may already be gone during teardown, so it is checked before
            // unsubscribing.
            if (PointerTypeManager.DoesSingletonInstanceExist(throwException: false))
            {
                PointerTypeManager.instance.OnInputTypeChanged -= Instance_OnInputTypeChanged;
            }
        }

        /// <summary>
        /// With isDelta, the value is added to the current position: a delta of (3, -2) at (100,
        /// 100) becomes (103, 98) before manipulators run. Inactive manipulators are skipped, and a
        /// false Perform keeps the prior value.
        /// </summary>
        public void UpdatePosition(Vector2 value, bool isDelta)
        {
            if (isDelta)
            {
                value = value + _cursorPosition_SS;
            }

            Vector2 manipulatedCursorPosition = value;
            foreach (ICursorPositionManipulator manipulator in positionManipulators)
            {
                if (!manipulator.Active)
                {
                    continue;
                }

                if (manipulator.Perform(manipulatedCursorPosition, out Vector2 performedCursorPosition))
                {
                    manipulatedCursorPosition = performedCursorPosition;
                }
            }

            // Returning here means unchanged input neither raises the frame rate nor fires the
            // event.
            if (CursorPosition_SS == manipulatedCursorPosition)
            {
                return;
            }

            FrameRateController.RequestHighFPSForSeconds(0.5f);

            CursorPosition_SS = manipulatedCursorPosition;
        }
    }
}
