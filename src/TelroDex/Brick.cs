/*
 * Defines the brick component, which sorts itself by its place in the scene hierarchy and reports
 * its state through injected bool bindings. It also tracks how its box colliders overlap the
 * spot's build volumes and no-build volumes. Anchor flags and source are worked out lazily from
 * parent object names and then cached, so the hierarchy must already be in place when they are
 * first read. AwakeEx resolves the bindings and then runs Initialize. OnEnableEx subscribes to the
 * spot's no-build registry and recomputes both intersections, and they are recomputed again when
 * services or the transform change. Rules for cloning, deletion and serialization combine anchor
 * state, source and palette state.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using ZALVETIA.Undo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace TelroDex
{
    /// <summary>
    /// Needs the shape-and-color binding component on the same object. SelectionBase makes the
    /// editor select this object when one of its children is clicked.
    /// </summary>
    [SelectionBase]
    [RequireComponent(typeof(BrickShapeAndColorDefaultValueRootBinding))]
    public class Brick : Brick_Base
    {
        /// <summary>
        /// Flags can be combined: a brick that anchors in both the build and simulate phases holds
        /// 3 (BuildAnchor | SimulateAnchor).
        /// </summary>
        [System.Flags]
        public enum AnchorFlagsEnum { None = 0, BuildAnchor = 1, SimulateAnchor = 2 };
        /// <summary>
        /// Auto is only a starting value. Initialize replaces it with one of the other values,
        /// chosen by the parent name, unless the brick is an anchor.
        /// </summary>
        public enum BrickSource { Auto = 0, Palette = 1, LevelBrick_Modifiable = 2, LevelBrick_NonModifiable = 4 };

        /// <summary>
        /// Per-instance sequence number set in the constructor. It is not serialized, so every
        /// construction assigns a fresh value; it appears in ToString.
        /// </summary>
        [System.NonSerialized] public int brickId;
        /// <summary>
        /// Counter shared by all bricks in the process and increased by every constructor call.
        /// </summary>
        static int brickCount = 0;

        /// <summary>
        /// Parent object names act as markers for classification, so renaming these objects in a
        /// scene changes how the bricks under them behave.
        /// </summary>
        const string AnchorBricksParentName = "Anchors";
        const string BuildOnlyAnchorBricksParentName = "Anchors_BuildOnly";
        const string SimulateOnlyAnchorBricksParentName = "Anchors_SimulateOnly";
        const string NonModifiableLevelBricksParentName = "NonModifiableLevelBricks";
        const string ModifiableLevelBricksParentName = "ModifiableLevelBricks";

        public Brick()
        {
            // Post-increment, so the first brick constructed gets id 0 and the next gets 1.
            brickId = brickCount++;
        }

        AnchorFlagsEnum anchorFlags;
        /// <summary>
        /// Once set, the flags are never recomputed, even if the brick is later reparented.
        /// </summary>
        bool hasSetAnchorFlags = false;

        public AnchorFlagsEnum AnchorFlags
        {
            get
            {
                if (!hasSetAnchorFlags)
                {
                    hasSetAnchorFlags = true;
                    // it's either parented directly to anchor-root-game-objects or AnchorAnimationPivot
                    Transform parent = transform.parent;
                    // Bricks under an AnchorAnimationPivot are classified by the grandparent's
                    // name instead of the parent's.
                    if (transform.parent.GetComponent<AnchorAnimationPivot>() != null)
                        parent = parent.parent;

                    // Example: a parent named "Anchors_BuildOnly" yields BuildAnchor only, so
                    // IsAnchor and IsBuildAnchor are true and IsSimulateAnchor is false. Any
                    // unlisted name yields None.
                    switch (parent.name)
                    {
                        case AnchorBricksParentName:
                            anchorFlags = AnchorFlagsEnum.BuildAnchor | AnchorFlagsEnum.SimulateAnchor;
                            break;
                        case BuildOnlyAnchorBricksParentName:
                            anchorFlags = AnchorFlagsEnum.BuildAnchor;
                            break;
                        case SimulateOnlyAnchorBricksParentName:
                            anchorFlags = AnchorFlagsEnum.SimulateAnchor;
                            break;
                        default:
                            anchorFlags = AnchorFlagsEnum.None;
                            break;
                    }
                }

                return anchorFlags;
            }
        }

        /// <summary>
        /// Serialized so the inspector can fix the source. Any value other than Auto is kept
        /// unchanged by Initialize.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_source")]
        [Tooltip("Auto does not work when bricks disabled by default or further parented (i.e. visibility) bc. they dont get initialized.\nNormally Auto should do the job.")]
        BrickSource source;

        public override bool IsAnchor
        {
            get
            {
                return AnchorFlags != AnchorFlagsEnum.None;
            }
        }

        public bool IsBuildAnchor => AnchorFlags.HasFlag(AnchorFlagsEnum.BuildAnchor);
        public bool IsSimulateAnchor => AnchorFlags.HasFlag(AnchorFlagsEnum.SimulateAnchor);

        public BrickSource Source
        {
            get
            {
                // Initialize runs only once because of its flag, so reading Source before AwakeEx
                // still resolves Auto.
                Initialize();
                return source;
            }
        }

        /// <summary>
        /// False for anchors and non-modifiable level bricks. Modifiable level bricks and palette
        /// bricks pass.
        /// </summary>
        public bool Modifyable => !IsAnchor && !(Source == BrickSource.LevelBrick_NonModifiable);
        /// <summary>
        /// Palette bricks still sitting in the palette are excluded from serialization.
        /// </summary>
        public bool Serialize => Modifyable && !InPalette;

        /// <summary>
        /// Only palette-sourced bricks that have left the palette can be deleted. Anchors and level
        /// bricks never can.
        /// </summary>
        public bool AllowDeletion => !IsAnchor && Source == BrickSource.Palette && !InPalette;

        // optimization: only ask game once and cache it (for whole session long!) with an int as char cannot be serialised
        int _brickIsFromDefaultSpotPalette = -1;
        /// <summary>
        /// Three states: -1 means not yet asked, 1 means found in the spot's brick set, 0 means not
        /// found.
        /// </summary>
        int BrickIsFromDefaultSpotPalette
        {
            get
            {
                if (_brickIsFromDefaultSpotPalette == -1)
                {
                    // Matches by ShapeAndColor equality against the bricks of the spot's brick set
                    // handler.
                    _brickIsFromDefaultSpotPalette = ConstructionSpot.BrickSetHandler.Bricks.Any(x => x.ShapeAndColor == this.ShapeAndColor) ? 1 : 0;
                }
                return _brickIsFromDefaultSpotPalette;
            }
        }

        /// <summary>
        /// Reports whether a usable copy exists or may be made, and returns any reused or created
        /// brick through useableClone, which is null otherwise.
        /// </summary>
        public bool IsCloneable(out Brick useableClone, bool createCloneIfSandbox = false)
        {
            useableClone = null;

            if (ConstructionSpot.IsMicroSpot || InPalette)
            {
                // Micro Spot bricks should not be cloned to a bigger spot
                // Palette bricks are initial bricks that do not need to exists multiple times.
                return false;
            }

            bool result = false;
            if (ConstructionSpot.SandboxModeOn)
            {
                // Bricks from the default assortment are never newly created here. Only an
                // existing in-palette brick with the same ShapeAndColor can be reused.
                if (BrickIsFromDefaultSpotPalette == 1)
                {
                    // sandbox mode active and brick is from default spot: use reusable brick or create new one
                    useableClone = ConstructionSpot.ActiveBricks.FirstOrDefault(x => x.InPalette && x.ShapeAndColor == this.ShapeAndColor);
                    result = useableClone != null;
                }
                else
                {
                    // sandbox mode on and brick is not from default brick assortment: clone
                    result = true;
                    // Without createCloneIfSandbox the result stays true while useableClone stays
                    // null, leaving creation to the caller.
                    if (createCloneIfSandbox)
                    {
                        // The finally block resets the static flag even if instantiation throws,
                        // so later instantiations are not treated as sandbox clones.
                        BrickInstantiator.isInstantiatingSandboxClone = true;
                        try
                        {
                            BrickInstantiator.TryInstantiateBrickAtSpot(ConstructionSpot, true, ShapeAndColor, ConstructionSpotSpacePosition, ConstructionSpotSpaceRotation, false, out useableClone);
                        }
                        finally
                        {
                            BrickInstantiator.isInstantiatingSandboxClone = false;
                        }

                        // A failed instantiation leaves useableClone null and turns the result to
                        // false.
                        result = useableClone != null;
                    }
                }
            }
            else
            {
                // no sandbox mode: only clone if nescessary
                // search for reuseable brick (e.g. Brick comes from deleted MicroSpot and is not bigger in new spot)
                useableClone = ConstructionSpot.ActiveBricks.FirstOrDefault(x => x.InPalette && x.ShapeAndColor == this.ShapeAndColor);
                result = useableClone != null;
            }
            return result;
        }


        /// <summary>
        /// Because this flag is serialized, a value saved as true makes Initialize return at once
        /// on load.
        /// </summary>
        [SerializeField]
        bool initialized = false;

        protected override IEnumerable AwakeEx()
        {
            // The true argument includes inactive children in the search.
            hasNoBuildVolume = GetComponentInChildren<NoBuildVolume>(true) != null;

            // Waits for the base initialization and all five bindings together, so they are
            // resolved before Initialize and IsAnchor are evaluated.
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                this.GetService(out hasPathToAnchorBinding, hasPathToAnchorBindingName, false, true, false),
                this.GetService(out isCompletelyInsideBuildVolumeBinding, isCompletelyInsideBuildVolumeBindingName, false, true, false),
                this.GetService(out brickActiveBinding, brickActiveBindingName, false, true, false),
                this.GetService(out brickErrorBinding, brickErrorBindingName, false, true, false),
                this.GetService(out inPaletteBinding, inPaletteBindingName, false, true, false)
            );

            Initialize();
            // Only non-anchor bricks request the selection handler.
            if(!IsAnchor)
                yield return InitializationBehaviour.WaitAll(base.AwakeEx(), this.GetService(out selection, null, false, true, false));
        }

        void Initialize()
        {
            if (initialized)
                return;
            initialized = true;
            // Anchors keep whatever source they have, and non-Auto sources are left as set.
            // Example: an Auto brick under "ModifiableLevelBricks" becomes LevelBrick_Modifiable,
            // and under any unlisted parent it becomes Palette.
            if (!IsAnchor && Source == BrickSource.Auto)
            {
                // Uses the direct parent. Unlike AnchorFlags, it does not skip an animation pivot.
                switch (transform.parent.name)
                {
                    case NonModifiableLevelBricksParentName:
                        source = BrickSource.LevelBrick_NonModifiable;
                        break;
                    case ModifiableLevelBricksParentName:
                        source = BrickSource.LevelBrick_Modifiable;
                        break;
                    default:
                        source = BrickSource.Palette;
                        break;
                }
            }
            // A simulate-only anchor deactivates every direct child, as the existing note says,
            // including inactive ones.
            if(IsSimulateAnchor && !IsBuildAnchor)
            {
                // disable build only elements
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // Enabling always clears palette state. The setter writes false whatever the source.
            InPalette = false;

            // Handlers are added on enable and removed on disable, so repeated enable/disable
            // cycles do not stack subscriptions.
            var noBuildRegistry = ConstructionSpot.NoBuildVolumeRegistry;
            noBuildRegistry.ElementAdded += NoBuildVolumeRegistry_ElementAddedOrRemoved;
            noBuildRegistry.ElementRemoved += NoBuildVolumeRegistry_ElementAddedOrRemoved;

            UpdateBuildVolumeIntersection();
            UpdateNoBuildVolumeIntersection();
        }

        protected override void OnDisableEx()
        {
            var noBuildRegistry = ConstructionSpot.NoBuildVolumeRegistry;
            // Tolerates a missing registry during disable, for example while objects are being
            // torn down.
            if (noBuildRegistry != null)
            {
                noBuildRegistry.ElementAdded -= NoBuildVolumeRegistry_ElementAddedOrRemoved;
                noBuildRegistry.ElementRemoved -= NoBuildVolumeRegistry_ElementAddedOrRemoved;
            }
            base.OnDisableEx();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            UpdateBuildVolumeIntersection();
            UpdateNoBuildVolumeIntersection();
        }

        public override void TransformChanged()
        {
            base.TransformChanged();
            UpdateBuildVolumeIntersection();
        }

        public void SetError()
        {
            // Only sets the error state to true; this method never clears it.
            brickErrorBinding.SetImmediate(true);
        }

        [SerializeField] RootBinding<bool> highlightedBinding;
        [SerializeField] RootBinding<bool> selectedBinding;

        public void SetSelected(bool selected)
        {
            // Highlight and selection bindings are optional. When one is unassigned, the call is
            // silently ignored.
            if (selectedBinding.IsNull())
            {
                return;
            }
            selectedBinding.SetImmediate(selected);
        }

        public void SetHighlighted(bool highlighted)
        {
            if (highlightedBinding.IsNull())
            {
                return;
            }
            highlightedBinding.SetImmediate(highlighted);
        }

        /// <summary>
        /// Colliders are assigned when the prefab is built. They feed every intersection count
        /// through BrickBoxColliderIntersector.
        /// </summary>
        [Header("Baked Properties")]
        [SerializeField, Tooltip("Set at prefab creation time.")]
        BoxCollider[] boxColliders = null;

        [Injected] BrickSelectionHandler selection;

        [Injected] RootBinding<bool> hasPathToAnchorBinding;
        [SerializeField, FormerlySerializedAs("connectedToAnchorBindingName")] string hasPathToAnchorBindingName;

        [Injected] RootBinding<bool> isCompletelyInsideBuildVolumeBinding;
        [SerializeField] string isCompletelyInsideBuildVolumeBindingName;

        [Injected] BrickActiveBinding brickActiveBinding;
        [SerializeField] string brickActiveBindingName;

        [Injected] RootBinding<bool> brickErrorBinding;
        [SerializeField] string brickErrorBindingName;

        [Injected] RootBinding<bool> inPaletteBinding;
        [SerializeField] string inPaletteBindingName;

        /// <summary>
        /// The getter is false unless the source is Palette, the spot is not a micro spot, and the
        /// binding is bound and holds true.
        /// </summary>
        public bool InPalette
        {
            get
            {
                return
                    Source == BrickSource.Palette &&
                    !ConstructionSpot.IsMicroSpot &&
                    inPaletteBinding != null &&
                    inPaletteBinding.IsBound &&
                    inPaletteBinding.Data;
            }

            set
            {
                // The value is masked before writing. In a micro spot, or for a non-palette brick,
                // setting true still stores false.
                inPaletteBinding.SetImmediate(value && Source == BrickSource.Palette && !ConstructionSpot.IsMicroSpot);
            }
        }

        public bool HasPathToAnchor
        {
            get
            {
                // An unbound or missing binding reads as false. The setter below assumes the
                // binding is assigned.
                return hasPathToAnchorBinding != null && hasPathToAnchorBinding.IsBound && hasPathToAnchorBinding.Data;
            }
            set
            {
                hasPathToAnchorBinding.SetImmediate(value);
            }
        }

        public bool IsCompletelyInsideBuildVolume
        {
            get
            {
                return isCompletelyInsideBuildVolumeBinding != null && isCompletelyInsideBuildVolumeBinding.IsBound && isCompletelyInsideBuildVolumeBinding.Data;
            }
            set
            {
                isCompletelyInsideBuildVolumeBinding.SetImmediate(value);
            }
        }

        public bool IsCompletelyOutsideBuildVolume
        {
            get
            {
                // Relies on the count stored by the last UpdateBuildVolumeIntersection. In a micro
                // spot that method returns early and leaves the count unchanged.
                return buildVolumeIntersectionCount == 0;
            }
        }

        public bool IsInMicroSpot
        {
            get
            {
                return ConstructionSpot.IsMicroSpot;
            }
        }

        bool isIntersectingNoBuildVolume = false;
        public bool IsIntersectingNoBuildVolume
        {
            get
            {
                return isIntersectingNoBuildVolume;
            }
            set
            {
                // SetChanged is raised only on an actual change, so repeated identical writes
                // cause no notifications.
                if (isIntersectingNoBuildVolume == value)
                    return;

                isIntersectingNoBuildVolume = value;
                SetChanged();
            }
        }
        /// <summary>
        /// Set in AwakeEx when any child, active or not, has a NoBuildVolume.
        /// </summary>
        [System.NonSerialized]
        public bool hasNoBuildVolume;


        public bool IsBrickActive
        {
            get
            {
                return brickActiveBinding != null && brickActiveBinding.IsBound && brickActiveBinding.Data;
            }
        }

        public BoundsInt Bounds_CS
        {
            get
            {
                // Brick bounds in construction-spot space, from the configuration's local bounds
                // moved and rotated by the brick's grid pose.
                return BrickBoundsHelper.Transform(BrickConfiguration.LocalBounds, ConstructionSpotSpacePosition, ConstructionSpotSpaceRotation);
            }
        }

        /// <summary>
        /// Unit grid axes rotated by the brick's rotation in the spot, for example the brick's own
        /// right direction.
        /// </summary>
        public Vector3Int Right => LegoGrid.RotateDirection(new Vector3Int(1, 0, 0), ConstructionSpotSpaceRotation);
        public Vector3Int Up => LegoGrid.RotateDirection(new Vector3Int(0, 1, 0), ConstructionSpotSpaceRotation);
        public Vector3Int Forward => LegoGrid.RotateDirection(new Vector3Int(0, 0, 1), ConstructionSpotSpaceRotation);

        public Vector3Int WorldPosition_Floor
        {
            get
            {
                // Shifts WorldPosition by the local bounds' lowest y along the brick's rounded up
                // vector. Example: bounds y of -1, up (0,1,0) and WorldPosition (2,5,3) give
                // (2,4,3). The setter applies the inverse.
                return WorldPosition + BrickConfiguration.LocalBounds.position.y * Vector3Int.RoundToInt(transform.up);
            }
            set
            {
                WorldPosition = value - BrickConfiguration.LocalBounds.position.y * Vector3Int.RoundToInt(transform.up);
            }
        }

        public Vector3Int LocalCenterPivot
        {
            get
            {
                return BrickConfiguration.CenterPivot; ;
            }
        }

        public Vector3Int WorldCenterPivot
        {
            get
            {
                // Transforms the local pivot to world space and rounds each component to the
                // nearest integer.
                return Vector3Int.RoundToInt(transform.TransformPoint(LocalCenterPivot));
            }
        }

        public BoxCollider[] BoxColliders
        {
            get { return boxColliders; }
        }

        void NoBuildVolumeRegistry_ElementAddedOrRemoved(TransformLegoGridBounds a)
        {
            UpdateNoBuildVolumeIntersection();
        }

        /// <summary>
        /// Example: a brick whose colliders cover 8 tiles with 6 of them inside build volumes
        /// stores 6, so it is neither completely inside nor completely outside.
        /// </summary>
        public void UpdateBuildVolumeIntersection()
        {
            if (!this.IsInitialized())
                return;

            if (BrickConfiguration == null)
            {
                // this may happen on game quit?
                return;
            }

            // In a micro spot every brick counts as inside, without any tile counting.
            if (ConstructionSpot.IsMicroSpot)
            {
                IsCompletelyInsideBuildVolume = true;
                return;
            }

            List<BoundsInt> boundsWS = ConstructionSpot.CombinedBuildVolumes.GridBounds_WS;

            // Per-collider counts are summed, and the total is then compared with the
            // configuration's collider tile count.
            buildVolumeIntersectionCount = BrickBoxColliderIntersector.GetIntersectingTileCount(this, boundsWS);

            IsCompletelyInsideBuildVolume = buildVolumeIntersectionCount == BrickConfiguration.BoxColliderTileCount;
        }

        [SerializeField]
        public bool allowRotation = true;

        int buildVolumeIntersectionCount = 0;
        /// <summary>
        /// Returns true only when the intersecting state flipped, so callers can react to changes
        /// alone. Before initialization it returns false.
        /// </summary>
        public bool UpdateNoBuildVolumeIntersection()
        {
            if (!this.IsInitialized())
                return false;

            var boundLists = ConstructionSpot.NoBuildVolumeRegistry.WorldBoundsInts;

            var intersectionCount = BrickBoxColliderIntersector.GetIntersectingTileCount(this, boundLists);

            var before = IsIntersectingNoBuildVolume;
            // Any single shared tile marks the brick as intersecting.
            IsIntersectingNoBuildVolume = intersectionCount != 0;
            return before != IsIntersectingNoBuildVolume;
        }

        public void RotateAround(Vector3Int pivot, int angle)
        {
            var pivotWorldPos = ConstructionSpot.ConstructionSpotToWorld(pivot);
            // Rotates by angle degrees about the vertical axis through the pivot's world position.
            transform.RotateAround(pivotWorldPos, Vector3Int.up, angle);

            // Snaps the rotated local transform back onto the grid and stores it as the new
            // spot-space pose.
            ConstructionSpotSpacePosition = LegoGrid.AlignWithGrid(transform.localPosition);
            ConstructionSpotSpaceRotation = LegoGrid.AlignRotation(transform.localRotation);
        }

        /// <summary>
        /// In horizontal tilt mode, builds a half-footprint offset along each axis that has input,
        /// then queries the closest face projection in that direction. A verticalMode other than -1
        /// and 0 queries straight up instead.
        /// </summary>
        public void MoveVisualBasedOnInput(Vector3 input, bool allowTilt, int verticalMode = 0, int dropHeight = 0)
        {
            if (verticalMode == 0 & allowTilt)
            {
                input.y = 0;
                Vector3 translation = Vector3.zero;

                var localBounds = BrickConfiguration.LocalBounds;
                if (Mathf.Abs(input.x) > 0)
                {
                    // A rounded yaw of 0 or 180 keeps the x/z sizes as they are. At 90 or 270 they
                    // swap. Example: a brick with size.x 2 and size.z 4 at yaw 90, with positive
                    // input.x, gives an offset of right times 2.
                    if (Mathf.RoundToInt(transform.rotation.eulerAngles.y) % 180 == 0)
                        translation += Vector3.right * Mathf.Sign(input.x) * localBounds.size.x * 0.5f;
                    else
                        translation += Vector3.right * Mathf.Sign(input.x) * localBounds.size.z * 0.5f;
                }

                if (Mathf.Abs(input.z) > 0)
                {
                    if (Mathf.RoundToInt(transform.rotation.eulerAngles.y) % 180 == 0)
                        translation += Vector3.forward * Mathf.Sign(input.z) * localBounds.size.z * 0.5f;
                    else
                        translation += Vector3.forward * Mathf.Sign(input.z) * localBounds.size.x * 0.5f;
                }

                var result = Intersector.GetClosestFaceProjectionResult(this, ConstructionSpotSpacePosition, ConstructionSpotSpaceRotation, translation.normalized);
            }
            else if (verticalMode != -1)
            {
                var result = Intersector.GetClosestFaceProjectionResult(this, ConstructionSpotSpacePosition, ConstructionSpotSpaceRotation, Vector3Int.up);
            }
        }

        public override string ToString()
        {
            // Example output: "Brick id=3 PathToAnchor". An anchor shows " Anchor" instead, and
            // that takes precedence over the path check.
            return $"{name} id={brickId}" + (IsAnchor ? " Anchor" : HasPathToAnchor ? " PathToAnchor" : "") + (IsIntersectingNoBuildVolume ? " NoBuildVolume" : "");
        }
    }
}
