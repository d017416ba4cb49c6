/*
 * Clicking undoes the newest command group through ChangeHistory, then clears the event system's
 * selected object, leaving no UI element selected.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using ZALVETIA.Essentials;

namespace ZALVETIA.Undo
{
    public class UndoButton : CSButton
    {
        protected override void OnClicked()
        {
            ChangeHistory.Undo();
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
