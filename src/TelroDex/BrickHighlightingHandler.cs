/*
 * Highlights the brick under the cursor, but only while every configured layer state is set and no
 * element manipulation lock is held. The allowed flag is recomputed when a layer state changes, on
 * enable, and when Update sees the lock flag flip. Its setter reapplies the highlight to the
 * current brick only when the value actually changes. A meta change removes the highlight from the
 * previous brick and gives the new one the current allowance. Disabling forces the highlight off.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex.Grid;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using ZALVETIA.GameSDK.Cursor;
using UnityEngine;

namespace TelroDex
{
    public class BrickHighlightingHandler : ABrickHandler<BrickHighlightingHandler>
    {
        [SerializeField]
        List<LayerState> activeStates;

        [Injected]
        StateManager stateManager;

        [Injected]
        CursorPositionSnapper cursorPositionSnapper;

        bool _allowHighlight;

        /// <summary>
        /// The early return in the setter keeps repeated recomputations with the same result from
        /// touching the brick again.
        /// </summary>
        bool AllowVisualHighlight
        {
            get => _allowHighlight;
            set
            {
                if (_allowHighlight == value)
                {
                    return;
                }

                _allowHighlight = value;
                UpdateCurrentBrick();
            }
        }

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out stateManager),
                GetService(out cursorPositionSnapper)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // The listener is registered before the first recomputation, so state changes from
            // then on are caught. The immediate call sets the starting value.
            StateManager.AddListener(StateManager_LayerStateChanged, ObservedLayers, stateManager);
            UpdateAllowHighlight();
        }

        protected override void OnDisableEx ()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged);
            // Going through the setter clears the highlight on the brick that is currently bound.
            AllowVisualHighlight = false;
        }

        void StateManager_LayerStateChanged(StateManager manager, LayerStateTransition transition)
        {
            UpdateAllowHighlight();
        }

        /// <summary>
        /// The last lock value Update has seen. It is compared each frame, so UpdateAllowHighlight
        /// runs only on a flip.
        /// </summary>
        bool elementManipulationLocked;
        
        void UpdateAllowHighlight()
        {
            // All returns true for an empty list, so with no configured states only the lock
            // decides.
            var allStatesActive = !elementManipulationLocked &&
                                  activeStates.All(x => StateManager.IsSet(x, stateManager));

            AllowVisualHighlight = allStatesActive;
        }

        void UpdateCurrentBrick()
        {
            // Without valid meta there is no brick to change, and MetaChanged applies the flag
            // once a valid brick arrives.
            if (!HasValidMeta)
            {
                return;
            }

            metaRootBinding.Data.Brick.SetHighlighted(AllowVisualHighlight);
        }

        protected override void MetaChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            // The previous brick is cleared before the new one is set, so at most the current
            // brick stays highlighted.
            if (before.Valid)
            {
                before.Brick.SetHighlighted(false);
            }
            if (after.Valid)
            {
                after.Brick.SetHighlighted(AllowVisualHighlight);
            } 
        }

        /// <summary>
        /// These layer names are the layers whose changes the listener registered on enable is told
        /// about.
        /// </summary>
        public IEnumerable<string> ObservedLayers => activeStates.Select(x => x.Layer);
        
        /// <summary>
        /// The manipulation lock is polled every frame, and the allowed state is only recomputed
        /// when it changes. While highlighting is allowed, the brick under the cursor is picked
        /// through the main camera into the meta binding.
        /// </summary>
        void Update()
        {
            var isLocked = ElementManipulationLock.IsLocked;
            if (elementManipulationLocked != isLocked)
            {
                elementManipulationLocked = isLocked;
                UpdateAllowHighlight();
            }

            if (AllowVisualHighlight)
            {
                metaRootBinding.SetImmediate(BrickHandlerMeta.GetMeta(Camera.main, cursorPositionSnapper.SnappedCursorPosition_SS));
            }
        }
    }
}
