/*
 * Tracks the selected brick. When the selection meta changes, it marks bricks selected or
 * deselected, fires instruction events and plays sounds. While it is enabled, a pointer input type
 * change or an undo/redo cancels all manipulation locks and clears the selection, so nothing stays
 * selected across those changes.
 */
using System.Collections;
using System.Collections.Generic;
using TelroDex.Grid;
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.PlayerInput;
using ZALVETIA.InstructionMachine;
using ZALVETIA.Undo;
using UnityEngine;

namespace TelroDex
{
    public class BrickSelectionHandler : ABrickHandler<BrickSelectionHandler>
    {
        [SerializeField]
        string selectBrickAudioId = "Brick_Select";

        [SerializeField]
        string deselectBrickAudioId = "Brick_Deselect";

        [Injected]
        PointerTypeManager pointerTypeManager;

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out pointerTypeManager)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Both subscriptions are removed in OnDisableEx, so the handler reacts only while
            // enabled.
            pointerTypeManager.OnInputTypeChanged += CancelAll;
            ChangeHistory.WillUndoRedo += CancelAll;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            pointerTypeManager.OnInputTypeChanged -= CancelAll;
            ChangeHistory.WillUndoRedo -= CancelAll;
        }

        void CancelAll()
        {
            ElementManipulationLock.CancelAll();
            // Sets the binding back to the default meta, which releases the selection.
            metaRootBinding.SetImmediate(default);
        }

        /// <summary>
        /// The previous brick is handled before the new one, so the BrickDeselected event fires
        /// before BrickSelected when switching bricks.
        /// </summary>
        protected override void MetaChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            if (before.Valid)
            {
                before.Brick.SetSelected(false);
                
                InstructionMachine.FireInstructionEvent("BrickDeselected");
                
                // Prevent sound over scene reload
                if (!after.Valid && AudioController.DoesInstanceExist())
                {
                    AudioController.Play(
                        deselectBrickAudioId,
                        before.CurrentAlignedManipulationPosition_Visual_WS,
                        null,
                        AudioChannelType.SoundEffect
                    );
                }
            }

            if (after.Valid)
            {
                after.Brick.SetSelected(true);
                
                InstructionMachine.FireInstructionEvent("BrickSelected");

                // The same instance check guards the select sound.
                if (AudioController.DoesInstanceExist())
                {
                    AudioController.Play(
                        selectBrickAudioId,
                        after.CurrentAlignedManipulationPosition_Visual_WS,
                        null,
                        AudioChannelType.SoundEffect
                    );
                }
            }
        }
    }
}
