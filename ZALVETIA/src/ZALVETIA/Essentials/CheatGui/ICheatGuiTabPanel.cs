/*
 * Contract for a cheat GUI tab that draws into a panel, shares touch-scroll state by ref, and
 * scrolls to either end.
 */
using UnityEngine;

namespace ZALVETIA.Essentials.CheatGui
{
    public interface ICheatGuiTabPanel
    {
        Cursor Draw(Cursor cursor, Rect panel, bool isTouch,
            ref int scrollFinger, ref Vector2 scrollStartFingerPos, ref bool fingerScrolled);

        internal Rect ScreenRect { get; }
        internal Vector2 ScrollPosition { get; }

        void ScrollToBottom();
        void ScrollToTop();
    }
}
