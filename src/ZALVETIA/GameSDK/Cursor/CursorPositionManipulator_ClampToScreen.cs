/*
 * Keeps the cursor inside the screen rectangle for every pointer type except XR, whose positions
 * are left unclamped.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK.PlayerInput;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    class CursorPositionManipulator_ClampToScreen : ACursorPositionManipulator
    {
        public override bool Active
        {
            get
            {
                return !(PointerTypeManager.instance.LastPointerType == PointerTypeManager.PointerType.XR);
            }
        }

        /// <summary>
        /// Bounds are inclusive, so a point exactly on the edge counts as inside and returns false.
        /// For example, (-5, 1200) on a 1920x1080 screen becomes (0, 1080) and returns true.
        /// </summary>
        public override bool Perform(Vector2 cursorPosition_SS, out Vector2 cursorPosition_SS_Manipulated)
        {
            cursorPosition_SS_Manipulated = cursorPosition_SS;

            if (cursorPosition_SS.x < 0 || cursorPosition_SS.x > Screen.width || cursorPosition_SS.y < 0 || cursorPosition_SS.y > Screen.height)
            {
                float x = Mathf.Min(Mathf.Max(cursorPosition_SS.x, 0.0f), Screen.width);
                float y = Mathf.Min(Mathf.Max(cursorPosition_SS.y, 0.0f), Screen.height);
                cursorPosition_SS_Manipulated = new Vector2(x, y);
                return true;
            }

            return false;
        }
    }
}
