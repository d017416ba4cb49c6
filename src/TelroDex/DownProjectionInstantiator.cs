/*
 * Draws projection markers under the selected brick while the ConstructionSpot layer is in
 * BuildMode. For every down-projection position of the brick's configuration, it box-casts
 * straight down, drops hits on the brick itself and hits covered by another collider, and records
 * each remaining hit's grid position, drop distance and stud flags. Each hit with a nonzero
 * distance gets a marker prefab chosen by those stud flags, and the nearest hits get a different
 * material. Zero-distance hits, meaning the brick rests on something, can instead play a landing
 * sound after a graph update. Selection changes, graph updates and BuildMode transitions each set
 * a flag, and LateUpdate performs at most one rebuild per frame.
 */
using ZALVETIA.AudioToolkit;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelroDex
{
    public class DownProjectionInstantiator : InitializationBehaviour
    {
        [SerializeField] private string selectedBrickMetaBindingName = "SelectedBrickMeta";
        [SerializeField] private string hitStudAudioItem = "Brick_HitStud";
        [SerializeField] private string hitSurfaceAudioItem = "Brick_HitSurface";

        [Injected] IBinding<BrickHandlerMeta> selectedBrickMetaBinding = null;
        [Injected] ConstructionChangedEventHandler constructionChangedEventHandler = null;
        [Injected] Config_Lego legoConfig = null;
        [Injected] StateManager stateManager = null;
        [SerializeField] string stateManagerName = null;
    
        /// <summary>
        /// Markers owned by this component. They are destroyed at the start of every update and on
        /// disable.
        /// </summary>
        private List<GameObject> instances = new List<GameObject>();
        /// <summary>
        /// Reused across updates and cleared before each collection. Instantiate and PlaySounds
        /// both read it after collection.
        /// </summary>
        private List<Hit> hits = new List<Hit>();
        /// <summary>
        /// Scratch list reused by SetMaterial.
        /// </summary>
        private List<Renderer> renderers = new List<Renderer>();
        /// <summary>
        /// The position is the grid-aligned hit point, and the distance is in grid units from the
        /// source position down to the hit. The stud flags record whether the source is a down stud
        /// and whether the hit lands on an up stud of another brick.
        /// </summary>
        private struct Hit
        {
            public Vector3Int position;
            public int distance;
            public bool isSourceStud;
            public bool isDestinationStud;
        }

        /// <summary>
        /// If any of these three flags is set, LateUpdate performs one rebuild and then clears all
        /// three.
        /// </summary>
        bool hasSelectionChanged = false;
        bool hasGraphChanged = false;
        bool hasBuildModeChanged = false;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out legoConfig),
                GetService(out selectedBrickMetaBinding, selectedBrickMetaBindingName),
                GetService(out stateManager, stateManagerName),
                GetService(out constructionChangedEventHandler)
            );
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            if (HasChanged(selectedBrickMetaBinding))
                hasSelectionChanged = true;
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            constructionChangedEventHandler.AfterBrickGraphUpdated += OnAfterBrickGraphUpdated;

            StateManager.AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield(), stateManager);

            // Forces a rebuild on the first LateUpdate after enabling. Because it sets the graph
            // flag, that rebuild may also play a landing sound.
            hasGraphChanged = true;
        }

        protected override void OnDisableEx()
        {
            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.AfterBrickGraphUpdated -= OnAfterBrickGraphUpdated;
            }

            StateManager.RemoveListener(StateManager_LayerStateChanged);

            ClearInstances();

            base.OnDisableEx();
        }

        private void OnAfterBrickGraphUpdated(ConstructionSpot a)
        {
            hasGraphChanged = true;
        }

        private void StateManager_LayerStateChanged(StateManager a, LayerStateTransition transition)
        {
            // Entering or leaving BuildMode triggers a rebuild; ConstructionSpot is the only layer
            // this listener receives.
            if (transition.StateFrom == "BuildMode")
                hasBuildModeChanged = true;

            if (transition.StateTo == "BuildMode")
                hasBuildModeChanged = true;
        }

        void LateUpdate()
        {
            if (!hasSelectionChanged && !hasGraphChanged && !hasBuildModeChanged)
                return;

            // The flags are cleared only after UpdateInstances, because it reads hasGraphChanged
            // to decide whether to play sounds.
            UpdateInstances();

            hasSelectionChanged = false;
            hasGraphChanged = false;
            hasBuildModeChanged = false;
        }
    
        private void UpdateInstances()
        {
            ClearInstances();

            // Outside BuildMode, and whenever there is no valid selection, the method returns with
            // the markers already cleared.
            if (stateManager.GetState("ConstructionSpot") != "BuildMode")
                return;

            if (!selectedBrickMetaBinding.IsBound || !selectedBrickMetaBinding.Data.Valid)
                return;

            var brick = selectedBrickMetaBinding.Data.Brick;
            if (brick == null)
                return;

            var configuration = brick.BrickConfiguration;
            if (configuration == null)
                return;       

            hits.Clear();

            var transform = brick.transform;

            // The box is centred half a cell above the aligned position and is shrunk by the
            // epsilon on each side, so it is slightly smaller than one cell.
            var offset = new Vector3Int(0, LegoGrid.halfGridSize.y, 0);
            var extents = LegoGrid.halfGridSize - Intersector.extentsEpsilon;
            // Shared buffer; BoxCast returns how many of its leading entries are valid.
            var raycastHits = RaycastCache.raycastHits;
            foreach (var downProjectionPosition in configuration.DownProjectionPositions)
            {
                var isDownStud = IsDownStud(configuration, downProjectionPosition);

                // The local projection position is moved into world space and snapped to the grid
                // before casting.
                var worldPosition = LegoGrid.AlignWithGrid(transform.TransformPoint(downProjectionPosition));
                var numberOfHits = Intersector.BoxCast(new GlobalBox()
                {
                    center = worldPosition + offset,
                    extents = extents,
                }, Vector3.down, float.MaxValue, raycastHits);

                for (var i = 0; i < numberOfHits; i++)
                {
                    var hit = raycastHits[i];
                    var hitPosition = LegoGrid.AlignWithGrid(hit.point);

                    Brick hitBrick = hit.collider.GetComponentInParent<Brick>();
                    // A hit counts as a brick hit when its collider has a Brick in its parents.
                    // Hits on the selected brick itself are skipped.
                    var isDestinationStud = hitBrick != null;
                    if (isDestinationStud && hitBrick == brick)
                        continue;

                    // Each hit is checked against the buffer entry just before it.
                    var isHitBlockedByBrickAbove = IsHitBlockedByBrickAbove(i, raycastHits, hitPosition.y, brick);
                    if (isHitBlockedByBrickAbove)
                        continue;

                    // For example, a projection at y 12 hitting at y 8 gives distance 4. A
                    // distance of 0 means the source position sits directly on the surface it hit.
                    var newHit = new Hit()
                    {
                        position = hitPosition,
                        distance = worldPosition.y - hitPosition.y,
                        isSourceStud = isDownStud,
                        isDestinationStud = isDestinationStud && HasHitStud(hitPosition, hitBrick),
                    };

                    hits.Add(newHit);
                }
            }

            // With no hits, the shortest distance stays int.MaxValue and Instantiate creates
            // nothing.
            int shortestDistance = GetShortestDistance(hits);
            Instantiate(shortestDistance);

            // Landing sounds play only for rebuilds caused, at least in part, by a graph update,
            // not for selection or mode changes alone.
            if (hasGraphChanged)
                PlaySounds(brick);
        }
    
        private void ClearInstances()
        {
            foreach (var a in instances)
            {
                a.DestroyImmediate();
            }

            instances.Clear();
        }
     
        /// <summary>
        /// Linear search of the configuration's down studs for this exact local position.
        /// </summary>
        static bool IsDownStud(BrickConfiguration configuration, Vector3Int position)
        {
            var isDownStud = false;
            foreach (var s in configuration.DownStuds.studs)
            {
                if (s != position)
                    continue;

                isDownStud = true;
                break;
            }

            return isDownStud;
        }
    
        /// <summary>
        /// Hit i is blocked when the previous buffer entry's collider has its rounded bottom at the
        /// hit's grid height; for example, a bottom at 7.98 rounds to 8 and blocks a hit at y 8.
        /// Index 0 is never blocked, and neither is an entry whose predecessor belongs to the
        /// selected brick.
        /// </summary>
        static bool IsHitBlockedByBrickAbove(int i, RaycastHit[] raycastHits, int hitPositionY, Brick brick)
        {
            if (i == 0)
                // The first element is not blocked by brick above.
                return false;

            var previousHit = raycastHits[i - 1];
            var previousCollider = previousHit.collider;

            Brick previousBrick = previousCollider.GetComponentInParent<Brick>();
            if (previousBrick != null && previousBrick == brick)
                return false;

            return Mathf.RoundToInt(previousCollider.bounds.min.y) == hitPositionY;
        }
    
        /// <summary>
        /// Returns int.MaxValue when the list is empty.
        /// </summary>
        static int GetShortestDistance(List<Hit> hits)
        {
            int shortestDistance = int.MaxValue;
            foreach (var a in hits)
            {
                var distance = a.distance;
                if (distance < shortestDistance)
                   shortestDistance = distance;
            }

            return shortestDistance;
        }
    
        /// <summary>
        /// The world hit point is moved into the hit brick's local space and snapped, then compared
        /// with that brick's up studs.
        /// </summary>
        static bool HasHitStud(Vector3Int hitPosition, Brick hitBrick)
        {
            BrickConfiguration hitConfiguration = hitBrick.BrickConfiguration;
            var alignedPosition = LegoGrid.AlignWithGrid(hitBrick.transform.InverseTransformPoint(hitPosition));
            foreach (var s in hitConfiguration.UpStuds.studs)
            {
                if (s != alignedPosition) continue;

                return true;
            }

            return false;
        }
    
        /// <summary>
        /// Zero-distance hits get no marker and only feed PlaySounds. Every hit at the shortest
        /// distance gets the ClosestHit material, and the rest get LaterHit; if the shortest
        /// distance is 0, no marker gets ClosestHit.
        /// </summary>
        private void Instantiate(int shortestDistance)
        {
            foreach (var hit in hits)
            {
                if (hit.distance == 0)
                    continue;

                var hitPosition = hit.position;
            
                // Markers are parented to this component's transform at the hit's grid position.
                GameObject hitProjection = GameObjectHelper.Instantiate(GetPrefab(hit.isSourceStud, hit.isDestinationStud), transform, hitPosition);
                var isClosestHit = hit.distance == shortestDistance;
                var material = GetMaterial(isClosestHit);
                SetMaterial(hitProjection, material);

                instances.Add(hitProjection);
            }
        }
    
        /// <summary>
        /// Only zero-distance hits whose source is a down stud count. A stud-on-stud contact wins
        /// over a plate contact, and at most one sound plays, at the brick's world position.
        /// </summary>
        void PlaySounds(Brick brick)
        {
            var haveHitStud = false;
            var haveHitPlate = false;
            foreach (var hit in hits)
            {
                if (hit.distance != 0)
                    continue;

                if (!hit.isSourceStud)
                    continue;

                if (hit.isDestinationStud)
                {
                    haveHitStud = true;
                    continue;
                }

                haveHitPlate = true;
            }

            if (haveHitStud)
            {
                AudioController.Play(hitStudAudioItem, brick.WorldPosition);
                return;
            }

            if (haveHitPlate)
            {
                AudioController.Play(hitSurfaceAudioItem, brick.WorldPosition);
                return;
            }
        }
    
        /// <summary>
        /// The List overload of GetComponentsInChildren skips inactive children, so only active
        /// renderers receive the material.
        /// </summary>
        void SetMaterial(GameObject instance, Material material)
        {
            renderers.Clear();
            instance.GetComponentsInChildren(renderers);
            foreach (var r in renderers)
            {
                r.material = material;
            }
        }

        /// <summary>
        /// The source flag picks Plate or Stud as the first word of the prefab name, and the
        /// destination flag picks the second.
        /// </summary>
        private GameObject GetPrefab(bool isSourceStud, bool isDestinationStud)
        {
            if (!isSourceStud)
            {
                return !isDestinationStud ? legoConfig.PlateOnPlate : legoConfig.PlateOnStud;
            }

            return !isDestinationStud ? legoConfig.StudOnPlate : legoConfig.StudOnStud;
        }

        private Material GetMaterial(bool isClosestHit)
            => isClosestHit ? legoConfig.ClosestHit : legoConfig.LaterHit;
    }
}
