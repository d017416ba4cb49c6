/*
 * Clicking redoes the last undone command group through ChangeHistory, then clears the event
 * system's selected object.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using ZALVETIA.Essentials;

namespace ZALVETIA.Undo
{
    public class RedoButton : CSButton
    {
        protected override void OnClicked()
        {
            ChangeHistory.Redo();
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
