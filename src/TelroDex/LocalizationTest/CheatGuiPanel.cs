/*
 * Draws one cheat GUI row split into a Show and a Hide button of half width each, raising
 * DialogShown or DialogHidden when pressed. Only one of the two is enabled at a time: Show while
 * no object exists, Hide while one does.
 */
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.IMGUI;
using System;

namespace TelroDex.LocalizationTest
{
    public class CheatGuiPanel
    {
        public event Action DialogShown;
        public event Action DialogHidden;

        public Cursor Draw(Cursor cursor, bool isRenderPass, bool hasGameObject)
        {
            var position = cursor.Allocate(ZALVETIA.Essentials.CheatGui.CheatGui.buttonHeight);

            var showButtonRect = position;
            showButtonRect.width /= 2;

            using (new GUIEnabledScope(!hasGameObject))
            {
                if (ZALVETIA.Essentials.CheatGui.CheatGui.Button(ref showButtonRect, ref cursor, isRenderPass, "Show"))
                {
                    DialogShown?.Invoke();
                }
            }

            var hideButtonRect = position;
            hideButtonRect.width /= 2;
            // Hide starts where Show ends, so both buttons share the single allocated row.
            hideButtonRect.x = showButtonRect.x + showButtonRect.width;

            using (new GUIEnabledScope(hasGameObject))
            {
                if (ZALVETIA.Essentials.CheatGui.CheatGui.Button(ref hideButtonRect, ref cursor, isRenderPass, "Hide"))
                {
                    DialogHidden?.Invoke();
                }
            }

            return cursor;
        }
    }
}
