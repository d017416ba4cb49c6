/*
 * Represents one building area as a Unity component. During its asynchronous awake it resolves its
 * injected services and registers every child Brick, inactive ones included. It also records the
 * spot's starting transform and the grid position and rotation of each modifiable level brick.
 * While enabled it follows selection and save-slot changes: each slot gets its own undo history
 * context, and edits made in build mode clear the finished flag. Helpers convert between world and
 * spot space, reset modifiable bricks or restore them from a savegame, and map them to and from a
 * "parentName:siblingIndex" id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.Undo;
using UnityEngine;
using UnityEngine.Assertions;
using Cinemachine;
using UnityEngine.Profiling;

namespace TelroDex
{
    /// <summary>
    /// Runs in edit mode as well as play mode, which is why GetNonPaletteBrickId branches on
    /// Application.isPlaying.
    /// </summary>
    [ExecuteAlways]
    public class ConstructionSpot : InitializationBehaviour
    {
        /// <summary>
        /// AwakeEx forces micro spots, those without a BrickSetHandler, to BuildOnly.
        /// </summary>
        public enum ConstructionSpotType
        {        
            Simulated,
            BuildOnly
        }

        [Header("Default Spots only")]
        [SerializeField]
        ConstructionSpotType _spotType = ConstructionSpotType.BuildOnly;

        /// <summary>
        /// -1 means no override, so SaveSlotsAmount falls back to the global config count.
        /// </summary>
        [SerializeField]
        int _saveSlotsOverride = -1;

        [SerializeField]
        bool _hasSandboxMode = true;

        public string SpotDescriptionLC => _spotDescriptionLokaKey;

        public BrickRegistry BrickRegistry => _brickRegistry;

        public NavigateBrickRegistry NavigateBrickRegistry => _navigateBrickRegistry;

        public IEnumerable<Brick> ActiveBricks => _brickRegistry.Elements.Where(x => x.isActiveAndEnabled);

        public TransformLegoGridBounds Bounds => _bounds;

        public ConstructionSpotChecksum ConstructionSpotChecksum => _constructionSpotChecksum;

        public SerializedConstructionSpotConstructions ConstructionSpotConstructions => _constructionSpotConstructions;

        public NoBuildVolumeRegistry NoBuildVolumeRegistry => noBuildVolumeRegistry;

        public bool FinishSilently => _finishSilently;

        public ConstructionSpotType SpotType => _spotType;

        public int SaveSlotsOverride => _saveSlotsOverride;

        /// <summary>
        /// Micro spots never get slots. Otherwise an override of 3 gives 3, and the default -1
        /// gives Config_Lego.ConstructionSpotSaveSlotCnt.
        /// </summary>
        public int SaveSlotsAmount => IsMicroSpot ? 0 : SaveSlotsOverride != -1 ? SaveSlotsOverride : Config_Lego.ConstructionSpotSaveSlotCnt;

        public bool HasSandboxMode => _hasSandboxMode && Config_Lego.Sandbox != Config_Lego.SandboxMode.Off;

        public bool ReplicablesOnlySpot => _replicablesOnlySpot;

        public LayerState ConstructionSpotSkyLayer => _constructionSpotSkyLayer;

        public Transform CopyOnSimulate => _copyOnSimulate;

        public Transform CopyOnSimulate_SimulateOnly => _copyOnSimulate_SimulateOnly;
        public BrickSetHandler BrickSetHandler => _brickSetHandler;
        public BrickSetPaletteHandler BrickSetPaletteHandler => _brickSetPaletteHandler;
        public Transform InstantiationParent => _instantiationParent;
        public Transform FloorGridPivot => _floorGridPivot;
        public CombinedBuildVolumes CombinedBuildVolumes => _combinedBuildVolumes;
        public bool IsMicroSpot => BrickSetHandler == null;
        /// <summary>
        /// Requires a non-micro spot with sandbox enabled both here and globally. Then either the
        /// config forces sandbox or the spot's finish reward has been granted once.
        /// </summary>
        public bool SandboxModeUnlocked => !IsMicroSpot && HasSandboxMode && (Config_Lego.Sandbox == Config_Lego.SandboxMode.Force || SpotFinishedOnce);
        /// <summary>
        /// Besides being unlocked, the spot reads the sandbox flag stored for its currently
        /// selected slot.
        /// </summary>
        public bool SandboxModeOn => SandboxModeUnlocked && HasSandboxMode && constructionsProfile.IsSandboxModeOn(this, constructionsProfile.GetSelectedSlot(this));

        public bool SpotFinishedOnce => rewardProfile.HasReward(SpotFinishedReward);

        /// <summary>
        /// The name is built lazily from the injected point of interest and then cached: a point of
        /// interest named X yields "X_Done". It only works once AwakeEx has resolved
        /// pointOfInterest.
        /// </summary>
        public string SpotFinishedReward => string.IsNullOrWhiteSpace(_spotFinishedReward) ? (_spotFinishedReward = pointOfInterest.Name + "_Done") : _spotFinishedReward;

        [SerializeField]
        [Header("Micro Spots only")]
        bool _finishSilently;
        #region Fields

        [SerializeField]
        bool _replicablesOnlySpot;

        [SerializeField]
        LayerState _constructionSpotSkyLayer = new LayerState("Sky", "ConstructionSpotDefault");

        [SerializeField]
        Transform _copyOnSimulate;

        [SerializeField]
        Transform _copyOnSimulate_SimulateOnly;

        [SerializeField]
        BrickSetHandler _brickSetHandler;
        [SerializeField]
        BrickSetPaletteHandler _brickSetPaletteHandler;
        [SerializeField]
        Transform _instantiationParent;
        [SerializeField]
        Transform _floorGridPivot;
        [SerializeField]
        CombinedBuildVolumes _combinedBuildVolumes;

        string _spotFinishedReward;

        [SerializeField]
        string _spotDescriptionLokaKey;
        [SerializeField]
        BrickRegistry _brickRegistry;
        [SerializeField]
        NavigateBrickRegistry _navigateBrickRegistry;
        [SerializeField]
        TransformLegoGridBounds _bounds;
        [SerializeField]
        ConstructionSpotChecksum _constructionSpotChecksum;
        [SerializeField]
        SerializedConstructionSpotConstructions _constructionSpotConstructions;

        [SerializeField]
        NoBuildVolumeRegistry noBuildVolumeRegistry;

        [SerializeField]
        string _constructionFinishedBindingName;

        [Injected]
        RootBinding<bool> _constructionFinishedBinding;


        [Injected]
        IBinding<ConstructionSpot> selectedConstructionSpotBinding;

        [SerializeField]
        string selectedConstructionSpotBindingName;

        [Injected]
        ConstructionChangedEventHandler changedEventHandler;
        [Injected]
        ConstructionsProfile constructionsProfile;
        [Injected]
        PointOfInterest pointOfInterest;
        [Injected]
        RewardProfile rewardProfile;
        [Injected]
        StateManager stateManager;

        public RootBinding<bool> ConstructionFinishedBinding => _constructionFinishedBinding;

        /// <summary>
        /// Reads as false whenever the binding is not bound, whatever its data.
        /// </summary>
        public bool ConstructionFinished => ConstructionFinishedBinding.IsBound && ConstructionFinishedBinding.Data;

        /// <summary>
        /// True only when this spot is the bound selection and both the Diorama/ConstructionSpot
        /// and ConstructionSpot/BuildMode states are set.
        /// </summary>
        public bool IsSelectedAndInConstructionSpotBuildMode => selectedConstructionSpotBinding.IsBound && selectedConstructionSpotBinding.Data == this && stateManager.IsSet("Diorama", "ConstructionSpot") && stateManager.IsSet("ConstructionSpot", "BuildMode");

        Vector3 initialPosition;
        Quaternion initialRotation;

        /// <summary>
        /// Filled once in AwakeEx, and only with LevelBrick_Modifiable bricks. Resets use it as the
        /// reference, so bricks missing from it are never moved by
        /// ResetNonPaletteBricksToInitialPosition.
        /// </summary>
        Dictionary<Brick, (Vector3Int constructionPosition, int constructionRotation)> modifyableInitialTransforms;

        public Vector3 InitialPosition => initialPosition;

        public Quaternion InitialRotation => initialRotation;

        /// <summary>
        /// One undo context per slot id. A context is created on first use and kept for the
        /// component's lifetime, so a slot's history survives switching to another slot and back.
        /// </summary>
        Dictionary<string, ChangeHistory.ChangeHistoryContext> undoStacks = new Dictionary<string, ChangeHistory.ChangeHistoryContext>();

        #endregion

        protected override IEnumerable AwakeEx()
        {
            // Every service lookup finishes before the rest of awake runs. The finished and
            // selection bindings are looked up by their serialized names.
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out this.pointOfInterest),
                GetService(out this.rewardProfile),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
                GetService(out changedEventHandler),
                GetService(out this._constructionFinishedBinding, _constructionFinishedBindingName),
                GetService(out constructionsProfile),
                GetService(out stateManager),
                GetService<BrickSetHandler>()
            );
            // A micro spot with any other type is corrected in place, with a warning, rather than
            // rejected.
            if (IsMicroSpot && _spotType != ConstructionSpotType.BuildOnly)
            {
                CSDebug.LogWarning("SpotType on MicroSpot was not set to BuildOnly.", this);
                _spotType = ConstructionSpotType.BuildOnly;
            }
            // The transform is captured before any brick handling, giving the InitialPosition and
            // InitialRotation reference pose.
            initialPosition = transform.position;
            initialRotation = transform.rotation;

            GetComponentsInChildren<Brick>(true).ForEach(RegisterBrick);
            // This must come after registration, because it reads the registry that the line above
            // fills.
            modifyableInitialTransforms = BrickRegistry.Elements.Where(x => x.Source == Brick.BrickSource.LevelBrick_Modifiable).ToDictionary(x => x, x => (x.ConstructionSpotSpacePosition, x.ConstructionSpotSpaceRotation));

        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // The SpotConstructionChanged subscription is not made here. It is made only when this
            // spot becomes selected, yet OnDisableEx still removes it in case the spot is disabled
            // while selected.
            selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;
            constructionsProfile.SpotSlotChanged += ConstructionsProfile_SpotSlotChanged;
        }



        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;
            constructionsProfile.SpotSlotChanged -= ConstructionsProfile_SpotSlotChanged;
            changedEventHandler.SpotConstructionChanged -= ChangedEventHandler_Changed;
        }

        private void ConstructionsProfile_SpotSlotChanged(string spotName, string lastSlot, string newSlot)
        {
            // The slot event is raised for every spot, so it is filtered by GameObject name. It is
            // also ignored unless this spot is selected, so only the active spot swaps the global
            // undo context.
            if (spotName != name) return;
            if (!(selectedConstructionSpotBinding.IsBound && selectedConstructionSpotBinding.Data == this)) return;

            // The old slot's context is unset before the new one is set, leaving exactly the new
            // slot's history active.
            UnRegisterUndoStack(lastSlot);
            RegisterUndoStack(newSlot);
        }

        void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
        {
            // Both branches are checked independently, so a change from this spot to itself
            // unsubscribes and then resubscribes.
            if (before == this)
            {
                changedEventHandler.SpotConstructionChanged -= ChangedEventHandler_Changed;
                CSDebug.Log("Spot exited: " + name);
                UnRegisterUndoStack(constructionsProfile.GetSelectedSlot(this));
            }
            if (after == this)
            {
                changedEventHandler.SpotConstructionChanged += ChangedEventHandler_Changed;
                CSDebug.Log("Spot entered: " + name);
                RegisterUndoStack(constructionsProfile.GetSelectedSlot(this));
            }

        }

        /// <summary>
        /// Creates the slot's context on demand and makes it the active ChangeHistory context.
        /// </summary>
        void RegisterUndoStack(string slotId)
        {
            if (!undoStacks.TryGetValue(slotId, out ChangeHistory.ChangeHistoryContext context))
            {
                undoStacks.Add(slotId, context = new ChangeHistory.ChangeHistoryContext());
            }
            ChangeHistory.SetContext(context);
        }

        void UnRegisterUndoStack(string slotId)
        {
            // A slot that was never registered has no context to unset, so nothing happens.
            if (!undoStacks.TryGetValue(slotId, out ChangeHistory.ChangeHistoryContext context))
            {
                return;
            }
            ChangeHistory.UnsetContext(context);
        }

        void ChangedEventHandler_Changed(IDependencyObject obj)
        {
            // Any construction change made in build mode with the HUD shown marks the construction
            // unfinished again.
            if (stateManager.IsSet("ConstructionSpot", "BuildMode") && stateManager.IsSet("SpotHUD", "True"))
            {
                ConstructionFinishedBinding.SetImmediate(false);
            }
        }

        public Vector3 ConstructionSpotToWorld(Vector3 constructionSpotSpacePosition)
        {
           // TransformPoint applies the spot's position, rotation and scale. The rotation
           // overloads below use rotation only.
           return transform.TransformPoint(constructionSpotSpacePosition);
        }

        public Vector3 WorldToConstructionSpot(Vector3 worldPosition)
        {
            return transform.InverseTransformPoint(worldPosition);
        }

        public Quaternion ConstructionSpotToWorld(Quaternion constructionSpotSpaceRotation)
        {
            return transform.rotation* constructionSpotSpaceRotation;
        }

        public Quaternion WorldToConstructionSpot(Quaternion worldRotation)
        {
            return Quaternion.Inverse(transform.rotation) * worldRotation;
        }

        void RegisterBrick (Brick x) 
        {
            // Registration goes through AddDistinct, not a plain add.
            this.BrickRegistry.AddDistinct(x);
        }

        public List<Brick> GetSerializableBricks()
        {
            // Returns a new list of active bricks flagged Serialize. The overload below appends to
            // the caller's list without clearing it.
            return ActiveBricks.Where(b => b.Serialize).ToList();
        }

        public void GetSerializableBricks(List<Brick> bricks)
        {
            bricks.AddRange(ActiveBricks.Where(b => b.Serialize));
        }

        public void ClearConstruction()
        {
            // Only bricks allowing deletion are removed. Modifiable level bricks then go back to
            // their recorded positions, and the finished flag is cleared.
            BrickRegistry.Elements.RemoveAll(x => x.AllowDeletion);
            ResetNonPaletteBricksToInitialPosition(false);
            ConstructionFinishedBinding.SetImmediate(false);
        }

        /// <summary>
        /// With onlyInvalid false every registered brick is considered; with true only bricks whose
        /// IsBrickActive is false. Either way, only bricks recorded in modifyableInitialTransforms
        /// are moved. No-build-volume intersections are then recomputed over all active bricks.
        /// </summary>
        internal void ResetNonPaletteBricksToInitialPosition(bool onlyInvalid)
        {
            foreach(Brick brick in BrickRegistry.Elements)
            {
                if(!onlyInvalid || !brick.IsBrickActive)
                {
                    if(modifyableInitialTransforms.TryGetValue(brick, out (Vector3Int constructionPosition, int constructionRotation) initialTransform))
                    {
                        // The rotation is set before the position, and the build-volume
                        // intersection is refreshed immediately for each moved brick.
                        brick.ConstructionSpotSpaceRotation = initialTransform.constructionRotation;
                        brick.ConstructionSpotSpacePosition = initialTransform.constructionPosition;
                        brick.UpdateBuildVolumeIntersection();
                    }
                }
            }
            NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(ActiveBricks, ActiveBricks);
        }

        internal void SetNonPaletteBricksSavegamePosition()
        {
            // Starting from the recorded positions means bricks the savegame does not mention keep
            // their defaults.
            ResetNonPaletteBricksToInitialPosition(false);
            var saveSlot = SingletonInitializationBehaviour<ConstructionsHandler>.instance.GetSavegameSlotName(this);
            // The savegame is looked up for the slot ConstructionsHandler reports, using the
            // SlotSaved load order.
            var savegame = constructionsProfile.GetConstructionSpotSavegame(this, saveSlot, ConstructionsProfile.ConstructionLoadOrder.SlotSaved);
            if(savegame != null)
            {
                foreach(SerializedBrick serializedBrick in savegame.Bricks)
                {
                    if(!string.IsNullOrWhiteSpace(serializedBrick.NonPaletteBrickId))
                    {
                        var brick = GetNonPaletteBrickById(serializedBrick.NonPaletteBrickId);
                        if(brick != null)
                        {
                            brick.ConstructionSpotSpaceRotation = serializedBrick.Rotation;
                            // Saved positions are rounded to the grid: (2.4, 0, 3.6) becomes (2,
                            // 0, 4).
                            brick.ConstructionSpotSpacePosition = Vector3Int.RoundToInt(serializedBrick.Position);
                            brick.UpdateBuildVolumeIntersection();
                        }
                    }
                }
                // Skipped when there is no savegame; the reset above has already recomputed
                // intersections for that case.
                NoBuildVolumeIntersectionUpdater.UpdateNoBuildVolumeIntersection(ActiveBricks, ActiveBricks);
            }
        }

        /// <summary>
        /// Parses ids written by GetNonPaletteBrickId: "Group:3" gives parent "Group" and child
        /// index 3. Splitting at the last colon lets parent names contain colons. An id without a
        /// colon, a non-numeric index or an out-of-range child throws; the catch block logs it and
        /// returns null.
        /// </summary>
        internal Brick GetNonPaletteBrickById(string nonPaletteBrickId)
        {
            try
            {
                // An empty registry short-circuits to null before any parsing.
                if(BrickRegistry.Elements.Count == 0)
                {
                    return null;
                }
                int index = nonPaletteBrickId.LastIndexOf(':');
                string parentName = nonPaletteBrickId.Substring(0, index);
                int childIndex = CultureNeutralParse.Int(nonPaletteBrickId.Substring(index + 1));

                Transform parent = this.transform.Find(parentName, true);
                if(parent == null)
                {
                    return null;
                }
                // Unity's GetChild throws for an out-of-range index rather than returning null, so
                // that case ends in the catch block.
                Transform child = parent.GetChild(childIndex);
                if(child == null)
                {
                    return null;
                }

                return child.GetComponent<Brick>();
    
            }
            catch(Exception)
            {
                CSDebug.LogError("Brick not found by id " + nonPaletteBrickId);
                return null;
            }
        }

        /// <summary>
        /// Only modifiable level bricks get an id; every other source gets an empty string. The id
        /// is the brick's parent name and its sibling index, the format GetNonPaletteBrickById
        /// parses.
        /// </summary>
        internal string GetNonPaletteBrickId(Brick brick)
        {
            if(brick.Source == Brick.BrickSource.LevelBrick_Modifiable)
            {
                if(!Application.isPlaying)
                {
                    // In edit mode the brick is located by name under
                    // Bricks/ModifiableLevelBricks. A missing or duplicated name logs an error and
                    // yields an empty id.
                    List<Transform> found = transform.Find("Bricks/ModifiableLevelBricks").FindAll(brick.name, true).ToList();
                    if(found.Count!=1) 
                    { 
                        CSDebug.LogError("Brick not found uniquely in ModifiableLevelBricks");
                        return "";
                    }
                    Transform parent = found[0];
                    // The id uses the parent and sibling index of the transform found, not of the
                    // brick passed in.
                    return string.Format("{0}:{1}", parent.parent.name, parent.GetSiblingIndex());
                }
                else
                {
                    // In play mode the brick's own transform supplies the parent name and sibling
                    // index directly.
                    return string.Format("{0}:{1}", brick.transform.parent.name, brick.transform.GetSiblingIndex());
                }
            }
            return "";
        }
    }


    public class ConstructionSpotBlockerCollider : InitializationBehaviour
    {
    }
}
