/*
 * Shows the target only on the construction spot found among its parents, and re-checks whenever
 * the bound spot changes or a layer state in the Diorama group changes. While the ConstructionSpot
 * layer state is set, the target is visible exactly when the bound spot is that parent spot. While
 * that state is not set, visibleWhenInNoSpot decides, flipped by invert. With no parent spot, only
 * invert counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionSpotVisibility: Visibility<IBinding<ConstructionSpot>>
    {
        [SerializeField]
        private LayerState constructionSpotState = new LayerState("Diorama", "ConstructionSpot");

        [Injected]
        private StateManager stateManager;

        [SerializeField]
        private bool visibleWhenInNoSpot = true;

        private ConstructionSpot constructionSpot;
        
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(), 
                                 GetService(out stateManager));

            this.constructionSpot = GetComponentInParent<ConstructionSpot>();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Subscribed only while enabled and removed in OnDisableEx, so a disabled object
            // ignores Diorama layer changes.
            StateManager.AddListener(StateManager_LayerStateChanged, new[] { "Diorama" }, stateManager);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            StateManager.RemoveListener(StateManager_LayerStateChanged);
        }

        private void StateManager_LayerStateChanged(StateManager stateManager, LayerStateTransition layerTransition)
        {
            UpdateVisibility();
        }

        protected override void OnServiceChanged()
        {
            UpdateVisibility();
        }
        
        private void UpdateVisibility()
        {
            // Unspecified construction spot
            if (this.constructionSpot == null)
            {
                SetVisible(invert, forceSet: false);
                return;
            }
            else if (!stateManager.IsSet(this.constructionSpotState))
            {
                // Example: visibleWhenInNoSpot true and invert true give true ^ true = false, so
                // the target is hidden.
                SetVisible(visibleWhenInNoSpot ^ invert, forceSet: false);
                return;
            }

            SetVisible(EqualityComparer<ConstructionSpot>.Default.Equals(Source.Data, this.constructionSpot), forceSet: false);
            
            base.OnServiceChanged();
        }
    }
}
