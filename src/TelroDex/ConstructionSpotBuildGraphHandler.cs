/*
 * Keeps a BuildModeGraph of this construction spot's active bricks up to date. Full rebuilds
 * happen when this spot becomes the selected one, when its savegame loads, on enable after the
 * initial load, and on Diorama or SpotTutorialState transitions; some of these run at once and
 * others are deferred to LateUpdate. Between rebuilds, brick added, removed and changed events for
 * this spot patch the graph one brick at a time. The inSpot and lateUpdateBuildGraph flags carry
 * state between the layer callback and LateUpdate, and both are reset on disable. Whenever no spot
 * is selected, each rebuild also resets non-palette bricks to their initial positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Dependency;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    /// <summary>
    /// Execution order -1 makes Unity run this component's callbacks, including LateUpdate, before
    /// components at the default order 0.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class ConstructionSpotBuildGraphHandler : InitializationBehaviour, ILayerStateCallbackOrder
    {
        [Injected] private ConstructionSpot constructionSpot = null;
        [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding = null;
        [Injected] private ConstructionChangedEventHandler constructionChangedEventHandler = null;
        [SerializeField] private string selectedConstructionSpotBindingName = null;

        /// <summary>
        /// Created in AwakeEx from the GameObject's name, so it is null until initialization has
        /// finished.
        /// </summary>
        private BuildModeGraph hasPathToAnchorGraph = null;
        /// <summary>
        /// Requests a rebuild on the next LateUpdate. It is set by layer transitions and cleared in
        /// LateUpdate and on disable.
        /// </summary>
        private bool lateUpdateBuildGraph = false;
        
        [Injected] StateManager stateManager = null;
        

        /// <summary>
        /// Set on entering the Diorama ConstructionSpot state while this spot is selected, and
        /// cleared on leaving it. It gates the exit rebuild and the tutorial-triggered rebuilds.
        /// </summary>
        private bool inSpot = false;
        [Injected] private ConstructionSpotInitialSavegameLoader initialSavegameLoader;

        /// <summary>
        /// Reports -3 as this listener's order for layer state callbacks.
        /// </summary>
        public int LayerStateCallbackOrder => -3;
        
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out constructionSpot),
                GetService(out stateManager),
                GetService(out initialSavegameLoader),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
                GetService(out constructionChangedEventHandler)
            );

            hasPathToAnchorGraph = new BuildModeGraph(name);

            // GetComponentsInChildren(false) skips inactive objects. Because && binds tighter than
            // ||, the filter keeps non-anchors, plus build anchors that are not simulate anchors.
            var bricks = GetComponentsInChildren<Brick>(false)
                .Where(b => !b.IsAnchor || b.IsBuildAnchor && !b.IsSimulateAnchor).ToList();
            
            // Binding components on those bricks are collected so that AwakeEx can yield frame by
            // frame until every brick and every binding reports initialized.
            var brickBindings = bricks
                .SelectMany(b => b.GetComponents<InitializationBehaviour>().Where(i => i is IBinding)).ToList();
            
            while (bricks.Any(b => !b.IsInitialized())) yield return null;
            while (brickBindings.Any(b => !b.IsInitialized())) yield return null;
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            // Rebuilds only when the selected spot binding is bound to this exact spot and has
            // changed since the last check. Selecting some other spot triggers nothing here.
            if (selectedConstructionSpotBinding.IsBound && 
                selectedConstructionSpotBinding.Data == constructionSpot &&
                HasChanged(selectedConstructionSpotBinding))
            {
                CreateGraph();
            }
        }
        
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            
            constructionChangedEventHandler.SavegameLoaded += ConstructionChangedEventHandler_SavegameLoaded;

            constructionChangedEventHandler.BrickAdded += ConstructionChangedEventHandler_BrickAdded;

            constructionChangedEventHandler.BrickRemoved += ConstructionChangedEventHandler_BrickRemoved;

            constructionChangedEventHandler.BrickChanged += ConstructionChangedEventHandler_BrickChanged;
            
            // Listens to both the Diorama and the SpotTutorialState layers on the injected state
            // manager.
            StateManager.AddListener(StateManager_LayerStateChanged, "Diorama".Yield().Append("SpotTutorialState"), stateManager);

            // If the initial savegame is already loaded at enable time, the graph is built
            // immediately; otherwise it waits for SavegameLoaded or another trigger.
            if (initialSavegameLoader.Loaded)
                CreateGraph();
        }
        
        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            StateManager.RemoveListener(StateManager_LayerStateChanged);

            // Unsubscribes only when the handler was actually resolved.
            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.SavegameLoaded -= ConstructionChangedEventHandler_SavegameLoaded;

                constructionChangedEventHandler.BrickAdded -= ConstructionChangedEventHandler_BrickAdded;

                constructionChangedEventHandler.BrickRemoved -= ConstructionChangedEventHandler_BrickRemoved;

                constructionChangedEventHandler.BrickChanged -= ConstructionChangedEventHandler_BrickChanged;
            }

            // Pending rebuild requests and the in-spot state are dropped, so the next OnEnableEx
            // decides afresh whether to build.
            lateUpdateBuildGraph = false;
            inSpot = false;
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            // Entering ConstructionSpot from any Diorama state while this spot is selected does
            // not build inside the callback; it only marks entry and defers the rebuild to
            // LateUpdate.
            if (transition == LayerStateTransition.FromAnyToSpecific(new LayerState("Diorama", "ConstructionSpot")) &&
                selectedConstructionSpotBinding.Data == constructionSpot)
            {
                inSpot = true;
                lateUpdateBuildGraph = true;
                return;
            }

            // Leaving ConstructionSpot for any Diorama state, after having entered it, rebuilds
            // immediately rather than deferring.
            if (inSpot && transition == new LayerStateTransition("Diorama", LayerStateTransition.StateSelector.Specific, LayerStateTransition.StateSelector.Any, "ConstructionSpot", ""))
            {
                inSpot = false;

                CreateGraph();

                if (!selectedConstructionSpotBinding.IsBound)
                    constructionSpot.ResetNonPaletteBricksToInitialPosition(true);

                return;
            }
            // Any SpotTutorialState change while in the spot only schedules a deferred rebuild.
            if (inSpot && transition == new LayerStateTransition("SpotTutorialState", LayerStateTransition.StateSelector.Any, LayerStateTransition.StateSelector.Any, "", ""))
            {
                lateUpdateBuildGraph = true;
            }
            
        }

        /// <summary>
        /// Runs a deferred rebuild at most once per frame, however many transitions requested one
        /// during that frame.
        /// </summary>
        private void LateUpdate()
        {
            if (lateUpdateBuildGraph)
            {
                lateUpdateBuildGraph = false;
                CreateGraph();
            }
        }

        /// <summary>
        /// Every event handler receives the spot the event concerns and ignores events for other
        /// spots.
        /// </summary>
        void ConstructionChangedEventHandler_SavegameLoaded(ConstructionSpot constructionSpot)
        {
            if (this.constructionSpot != constructionSpot)
                return;

            CreateGraph();
        }

        void CreateGraph()
        {
            // Flushes the DependencySynchronizer queue before ActiveBricks is read, so any queued
            // work has run before the graph is built.
            DependencySynchronizer.RunQueue();

            hasPathToAnchorGraph.CreateGraph(constructionSpot.ActiveBricks);

            // When no spot is selected, non-palette bricks go back to their initial positions
            // after each rebuild.
            if (!selectedConstructionSpotBinding.IsBound)
                constructionSpot.ResetNonPaletteBricksToInitialPosition(true);
        }

        private void ConstructionChangedEventHandler_BrickAdded(ConstructionSpot constructionSpot, Brick brick)
        {
            if (this.constructionSpot != constructionSpot)
                return;

            // Bricks added while a sandbox clone is being instantiated are kept out of the graph.
            if (BrickInstantiator.isInstantiatingSandboxClone) 
                return;

            hasPathToAnchorGraph.AddBrick(brick);
        }

        void ConstructionChangedEventHandler_BrickRemoved(ConstructionSpot constructionSpot, Brick brick)
        {
            if (this.constructionSpot != constructionSpot)
                return;

            hasPathToAnchorGraph.RemoveBrick(brick);
        }

        void ConstructionChangedEventHandler_BrickChanged(ConstructionSpot constructionSpot, Brick brick,
            bool wasPlaceable, bool isPlaceable)
        {
            if (this.constructionSpot != constructionSpot)
                return;

            // The non-short-circuit & gives the same result as && here. A brick that was placeable
            // and still is gets removed and then re-added through the add handler, which means
            // that during sandbox clone instantiation it is only removed. A brick that becomes
            // placeable is added, one that stops being placeable is removed, and one that is
            // unplaceable both before and after is ignored.
            if (wasPlaceable & isPlaceable)
            {
                ConstructionChangedEventHandler_BrickRemoved(constructionSpot, brick);
                ConstructionChangedEventHandler_BrickAdded(constructionSpot, brick);
            }
            else if (!wasPlaceable & isPlaceable)
            {
                ConstructionChangedEventHandler_BrickAdded(constructionSpot, brick);
            }
            else if (wasPlaceable && !isPlaceable)
            {
                ConstructionChangedEventHandler_BrickRemoved(constructionSpot, brick);
            }
        }

        /// <summary>
        /// Delegates to the graph, which exists only after AwakeEx has run.
        /// </summary>
        public bool IsInGraph(Brick brick)
        {
            return hasPathToAnchorGraph.IsInGraph(brick);
        }
    }
}
