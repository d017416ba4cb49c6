/*
 * Decides whether a brick is shown. It weighs the Diorama, ConstructionSpot and Screens layer
 * states, the selected construction spot, the brick's anchor roles and source, and its active
 * binding. UpdateActiveState recomputes this whenever a watched layer changes while the component
 * is enabled, or when a service changes. The result always goes through SetVisible.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK;
using UnityEngine;

namespace TelroDex
{
    public class BrickVisibility : Visibility, ILayerStateCallbackOrder
    {
        public int LayerStateCallbackOrder => -2;
        
        [Injected] private BrickActiveBinding brickActiveBinding;
        [Injected] private StateManager stateManager;
        [Injected] private ConstructionSpot constructionSpot; // the one this brick was created for, not the one it might have been moved to
        [Injected] private Brick brick;
        [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding;
        [SerializeField] private string selectedConstructionSpotBindingName;
        
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brickActiveBinding, null, false, true, true),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
                GetService(out stateManager),
                GetService(out ConsistentServicesStepper _, null, false, true, true),
                GetService(out brick),
                GetService(out constructionSpot));
        }
        
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            StateManager.AddListener(StateManager_LayerStateChanged, ObservedStates, stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged); // when we're disabled, we don't care about changes
        }

        private void StateManager_LayerStateChanged(StateManager stateManager, LayerStateTransition layerTransition)
        {
            UpdateActiveState();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            UpdateActiveState();
        }

        /// <summary>
        /// The layers whose changes trigger UpdateActiveState; they are the layers it reads.
        /// </summary>
        private static List<string> ObservedStates = new List<string>() { "Diorama", "ConstructionSpot", "Screens" };
        
        private void UpdateActiveState()
        {
            // Without an active binding, the brick shows the invert setting instead of running the
            // rules below.
            if (!brickActiveBinding.IsBound)
            {
                SetVisible(invert, false);
                return;
            }

            // Both parts must hold; an unbound selection counts as not this brick's spot.
            var isThisBricksConstructionSpot =
                selectedConstructionSpotBinding.IsBound && selectedConstructionSpotBinding.Data == constructionSpot;
            var isConstructionSpotSelected = stateManager.IsSet("Diorama", "ConstructionSpot");
            // Simulation counts as started only while a spot is selected, the spot layer is in
            // SimulateMode and the stepper reports that it started.
            var isSimulationStarted = isConstructionSpotSelected &&
                                      stateManager.IsSet("ConstructionSpot", "SimulateMode") &&
                                      ConsistentServicesStepper.SimulationStarted;
            // An empty Screens state means no menu is open.
            var areMenusClosed = stateManager.IsSet("Screens", "");
            var shouldBeVisible = true;
            // The finally block applies shouldBeVisible even if a rule throws; the exception still
            // propagates afterwards.
            try
            {
                // While its own spot is simulating, the brick is hidden whatever its anchor role.
                if (isThisBricksConstructionSpot && isSimulationStarted)
                {
                    shouldBeVisible = false;
                }
                else if (isThisBricksConstructionSpot && isConstructionSpotSelected)
                {
                    // In its own spot's build view, simulate-only anchors are hidden. Other bricks
                    // follow the active binding only while menus are closed; with a menu open they
                    // keep the default of visible.
                    if (brick.IsSimulateAnchor && !brick.IsBuildAnchor)
                    {
                        shouldBeVisible = false;
                    }
                    else if (areMenusClosed)
                    {
                        shouldBeVisible = brickActiveBinding.Data;
                    }
                }
                else
                {
                    // Outside its own spot, build-only anchors are hidden, bricks not from the
                    // palette always show, and palette bricks follow the active binding. For
                    // example, a palette brick whose binding holds false is hidden.
                    if (brick.IsBuildAnchor && !brick.IsSimulateAnchor)
                    {
                        shouldBeVisible = false;
                    }
                    else if (brick.Source != Brick.BrickSource.Palette)
                    {
                        shouldBeVisible = true;
                    }
                    else
                    {
                        shouldBeVisible = brickActiveBinding.Data;
                    }
                }
            }
            finally
            {
                SetVisible(shouldBeVisible, false);
            }
        }
    }
}
