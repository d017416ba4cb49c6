/*
 * Keeps a UI element's interactable state matched to whether the chosen undo or redo stack of the
 * current history context has entries, refreshing on each ChangeHistory.Changed event while
 * enabled.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.Undo
{
    public class UndoRedoInteractable : Interactability
    {
        public UndoRedo undoRedo;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            ChangeHistory.Changed += ChangeHistory_Changed;
            // Sync at once, because Changed events raised while this was disabled were not
            // received.
            ChangeHistory_Changed();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            ChangeHistory.Changed -= ChangeHistory_Changed;
        }

        void ChangeHistory_Changed()
        {
            OnServiceChanged();

            SetInteractable(undoRedo == UndoRedo.undo ? ChangeHistory.CanUndo : ChangeHistory.CanRedo);
        }

        public enum UndoRedo
        {
            undo,
            redo
        }
    }
}
