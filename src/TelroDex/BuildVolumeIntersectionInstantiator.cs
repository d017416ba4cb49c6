/*
 * Places marker objects on the cell faces where the current brick crosses the selected spot's
 * build volume. Highlight and manipulation changes, brick edits on the selected spot, state layer
 * transitions and service changes only set the dirty flag. LateUpdate consumes that flag at most
 * once per frame: it picks the brick, destroys the old markers and, when the brick and the current
 * states allow it, gets faces from BuildVolumeIntersector and spawns one marker per face.
 * lastBrick keeps the brick used by the last rebuild, so events about other bricks are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex.LocalGrid;
using TordeRel;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using UnityEngine;

namespace TelroDex
{
    public class BuildVolumeIntersectionInstantiator : InitializationBehaviour
    {
        /// <summary>
        /// Supplies the build volumes used by Instantiate and filters BrickChanged events to the
        /// selected spot; a change of this service alone forces a rebuild.
        /// </summary>
        [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding;
        [SerializeField] private string selectedConstructionSpotBindingName = "SelectedConstructionSpot";

        [Injected] private IBinding<BrickHandlerMeta> highlightedBrickMeta;
        [SerializeField] private string highlightedBrickMetaName;

        [Injected] private IBinding<BrickHandlerMeta> manipulatedBrickMeta;
        [SerializeField] private string manipulatedBrickMetaName;

        [Injected] private ConstructionChangedEventHandler constructionChangedEventHandler;

        [Injected] private Config_Lego legoConfig;

        [Injected] private StateManager stateManager;
        [SerializeField] private string stateManagerName;


        /// <summary>
        /// Markers spawned by the last rebuild; ClearInstances destroys all of them before each
        /// rebuild and on disable.
        /// </summary>
        private List<GameObject> instances = new List<GameObject>();
        /// <summary>
        /// Reused for every rebuild to avoid allocating: Instantiate clears this list and the
        /// intersector appends to it.
        /// </summary>
        private readonly List<IntersectionFace> intersectionFaces = new List<IntersectionFace>();
        /// <summary>
        /// Must be empty before each intersection because the intersector appends to it;
        /// IntersectBricksWithBuildVolume clears it first.
        /// </summary>
        private readonly List<BoundsInt> worldBoxColliderBoundsInts = new List<BoundsInt>();
        /// <summary>
        /// Fixed backing storage that every rebuild hands to LocalGrid.Grid for the brick's local
        /// cell grid.
        /// </summary>
        private readonly Cell[] cellBuffer = new Cell[8000];

        /// <summary>
        /// Merges all events of one frame into a single rebuild in LateUpdate.
        /// </summary>
        private bool dirty;
        private Brick lastBrick;

        /// <summary>
        /// Scales for the marker prefab, whose local z is the face normal and so gets a depth of 1;
        /// faces with a y normal use the x and z cell sizes, and all other faces use x and y.
        /// </summary>
        private static readonly Vector3 horizontalFaceScale = new Vector3(LegoGrid.gridSize.x, LegoGrid.gridSize.z, 1);
        private static readonly Vector3 verticalFaceScale = new Vector3(LegoGrid.gridSize.x, LegoGrid.gridSize.y, 1);

        /// <summary>
        /// Resolves the brick to show: a valid manipulated brick wins over a valid highlighted one,
        /// and invalid or unbound data falls through, ending in null.
        /// </summary>
        private Brick UpdateForBrick
        {
            get
            {
                if (manipulatedBrickMeta.IsBound)
                {
                    if (manipulatedBrickMeta.Data.Valid)
                    {
                        return manipulatedBrickMeta.Data.Brick;
                    }
                }

                if (highlightedBrickMeta.IsBound)
                {
                    if (highlightedBrickMeta.Data.Valid)
                    {
                        return highlightedBrickMeta.Data.Brick;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Waits for all services; only a missing selected spot binding is logged as an error.
        /// </summary>
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out legoConfig),
                GetService(out stateManager, stateManagerName),
                GetService(out constructionChangedEventHandler),
                GetService(out manipulatedBrickMeta, manipulatedBrickMetaName),
                GetService(out highlightedBrickMeta, highlightedBrickMetaName),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName, logErrorWhenNotFound: true));
        }


        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (HasChanged(selectedConstructionSpotBinding)) dirty = true;
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            StateManager.AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield().Append("Screens"), stateManager);
            highlightedBrickMeta.OnDataChanged += BrickHighlightOrSelectionChanged;
            manipulatedBrickMeta.OnDataChanged += BrickHighlightOrSelectionChanged;
            constructionChangedEventHandler.BrickChanged += BrickChanged;
            constructionChangedEventHandler.BrickRemoved += BrickRemoved;
        }

        protected override void OnDisableEx()
        {
            StateManager.RemoveListener(StateManager_LayerStateChanged);
            highlightedBrickMeta.OnDataChanged -= BrickHighlightOrSelectionChanged;
            manipulatedBrickMeta.OnDataChanged -= BrickHighlightOrSelectionChanged;
            constructionChangedEventHandler.BrickChanged -= BrickChanged;
            constructionChangedEventHandler.BrickRemoved -= BrickRemoved;
            // Markers are destroyed on disable so none are left behind while this component is
            // inactive.
            ClearInstances();

            base.OnDisableEx();
        }

        private void BrickHighlightOrSelectionChanged(bool wasBoundBefore)
        {
            // Rebuilds only when the resolved brick really changes. For example, if nothing is
            // manipulated and the highlight moves from brick A to brick B, UpdateForBrick returns
            // B, which differs from lastBrick A.
            if (UpdateForBrick != lastBrick) dirty = true;
        }

        private void BrickChanged(ConstructionSpot constructionSpot, Brick brick, bool wasPlaceable, bool isPlaceable)
        {
            // Ignores edits on other spots, and all edits while no spot is selected.
            if (!selectedConstructionSpotBinding.IsBound || selectedConstructionSpotBinding.Data != constructionSpot)
                return;
            // Only edits to the brick currently shown can change its markers.
            if (brick != lastBrick)
                return;
            dirty = true;
        }

        private void BrickRemoved(ConstructionSpot constructionspot, Brick brick)
        {
            // A removal is handled like a change; the placeability flags are ignored by
            // BrickChanged. The rebuild then reads UpdateForBrick again.
            BrickChanged(constructionspot, brick, true, true);
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            if (transition.Layer == "ConstructionSpot")
            {
                // Leaving BuildMode needs a rebuild too: UpdateInstances clears the old markers
                // and then returns early because the state check fails.
                if (transition.StateFrom == "BuildMode")
                {
                    dirty = true;
                }

                if (transition.StateTo == "BuildMode")
                {
                    dirty = true;
                }
            }

            // Screen changes also trigger a rebuild; UpdateInstances then
            // shows markers only while the Screens layer is in its empty state.
            if (transition.Layer == "Screens")
            {
                dirty = true;
            }
        }

        private void LateUpdate()
        {
            if (!dirty)
                return;
            dirty = false;

            // lastBrick is stored even when UpdateInstances returns early, so later events are
            // compared against this brick.
            var brick = lastBrick = UpdateForBrick;

            UpdateInstances(brick);
        }

        private void UpdateInstances(Brick brick)
        {
            // Clearing first means every early return below leaves no markers.
            ClearInstances();

            if (brick == null)
                return;
            if (stateManager.GetState("ConstructionSpot") != "BuildMode")
                return;
            if (!stateManager.IsSet("Screens", ""))
                return;
            if (!selectedConstructionSpotBinding.IsBound)
                return;

            Instantiate(brick);
        }

        private void ClearInstances()
        {
            foreach (var instance in instances)
            {
                instance.DestroyImmediate();
            }

            instances.Clear();
        }


        private void Instantiate(Brick updateForBrick)
        {
            var worldSpaceBuildVolumeBoundsInts = selectedConstructionSpotBinding.Data.CombinedBuildVolumes.GridBounds_WS;
            intersectionFaces.Clear();

            IntersectBricksWithBuildVolume(updateForBrick, worldSpaceBuildVolumeBoundsInts);

            InstantiateFaces();
        }

        private void IntersectBricksWithBuildVolume(Brick brick, List<BoundsInt> worldSpaceBuildVolumeBoundsInts)
        {
            // Bricks that cannot partly cross a volume leave intersectionFaces empty, so
            // InstantiateFaces spawns nothing.
            if (IsNonIntersectingBrick(brick))
                return;

            worldBoxColliderBoundsInts.Clear();

            using (TordeRelProfiling.Profile("BuildVolumeIntersector.Intersect"))
            {
                BuildVolumeIntersector.Intersect(brick, worldSpaceBuildVolumeBoundsInts, worldBoxColliderBoundsInts, cellBuffer, intersectionFaces);
            }
        }

        /// <summary>
        /// True for any of these properties. A brick gets faces only if all of them are false,
        /// including being neither fully inside nor fully outside the build volume.
        /// </summary>
        private static bool IsNonIntersectingBrick(Brick brick)
        {
            return
                brick.IsAnchor ||
                brick.Source == Brick.BrickSource.LevelBrick_NonModifiable ||
                brick.IsInMicroSpot ||
                brick.InPalette ||
                brick.IsIntersectingNoBuildVolume ||
                brick.IsCompletelyOutsideBuildVolume ||
                brick.IsCompletelyInsideBuildVolume;
        }

        private void InstantiateFaces()
        {
            foreach (var face in intersectionFaces)
            {
                Vector3Int normal = face.normal;
                // Turns the prefab's forward axis onto the face normal.
                var rotation = Quaternion.FromToRotation(Vector3.forward, normal);

                Vector3 scale = verticalFaceScale;
                if (normal.y != 0)
                    scale = horizontalFaceScale;

                // Parented to this transform and placed at the face centre taken from the
                // intersector.
                var instance = legoConfig.BuildVolumeIntersection.Instantiate(transform, (Vector3)face.position, rotation, scale);
                instances.Add(instance);
            }
        }
    }
}
