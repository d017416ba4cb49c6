/*
 * Keeps one free brick of the bound shape and colour sitting in a palette slot inside a
 * construction spot, and spawns a new one when the slot is empty and bricks remain. Service
 * changes and the spot's change events all lead to CheckSpawn, which box-tests the slot's child
 * colliders, records the bricks it finds in occupiedBy, and then calls UpdatePaletteBrick to
 * decide which of them counts as the palette brick. Every assignment to PaletteBrick refreshes the
 * ghost renderers. Remaining counts come from the spot's BrickSetHandler, and SetPaletteChanged is
 * raised after each check so bound counts refresh. The spawn throttling counters are static, so
 * all palette instances share them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using Cinemachine;
using TordeRel;
using UnityEngine;

namespace TelroDex
{
    public class BrickPalette : InitializationBehaviour
    {
        /// <summary>
        /// Passed to TryDestroyBrickOfSpot on disable, and when true, moving the palette brick out
        /// of its slot grants the sandbox achievement reward.
        /// </summary>
        [SerializeField]
        bool sandboxPalette;
        /// <summary>
        /// When false, CheckSpawn skips the physics test, only re-evaluates the current palette
        /// brick, and spawns only when it holds none.
        /// </summary>
        [SerializeField]
        bool checkSpawnOverlap = true;

        [Injected]
        private ConstructionSpot constructionSpot;
        [Injected]
        private IBinding<BrickShapeAndColor> brickShapeAndColorBinding;
        [Injected]
        private BrickShapeAndColorCountToCountBinding brickShapeAndColorCountToCountBinding;
        [Injected]
        private ConstructionChangedEventHandler constructionChangedEventHandler;

        /// <summary>
        /// Current shape and colour from the binding; it drives count lookups, occupant matching
        /// and what gets spawned.
        /// </summary>
        public BrickShapeAndColor BrickShapeAndColor => brickShapeAndColorBinding.Data;

        /// <summary>
        /// Gathered in AwakeEx, including inactive children; the world bounds of each one define a
        /// box that must be free before a brick spawns.
        /// </summary>
        private Collider[] colliders;
        /// <summary>
        /// Template brick under this object: its transform gives the spawn pose, and bricks are
        /// compared against it to tell whether they still sit in the slot.
        /// </summary>
        private Brick_Base referenceBrick;
        /// <summary>
        /// Occupying brick that the player started moving; it is cleared when the move ends and
        /// re-added as an occupant when the move is cancelled.
        /// </summary>
        private Brick translatedOccupyingBrick;
        /// <summary>
        /// Bricks found in the slot by the last overlap test, without duplicates; with
        /// checkSpawnOverlap on, CheckSpawn rebuilds it from scratch.
        /// </summary>
        private List<Brick> occupiedBy = new();
        private Brick _paletteBrick = null;
        /// <summary>
        /// Brick currently held by this palette and marked InPalette, or null.
        /// </summary>
        private Brick PaletteBrick
        {
            get => _paletteBrick;
            set
            {
                _paletteBrick = value;
                UpdateGhostVisibilities();
            }
        }
        /// <summary>
        /// Hides the template's own visual and shows the ghost renderers only while no palette
        /// brick exists and at least one brick remains, so with a remaining count of 0 the ghost
        /// stays hidden as well.
        /// </summary>
        private void UpdateGhostVisibilities()
        {
            var isGhostRelevant = _paletteBrick == null && RemainingBrickCount > 0;
            referenceBrick.VisualRenderer.gameObject.SetActive(false);
            foreach (var renderer in referenceBrick.RenderersToToggleInPaletteGhostBrick)
            {
                renderer.gameObject.SetActive(isGhostRelevant);
            }
        }

        /// <summary>
        /// Shrinks each half-extent by 0.01 so that a brick merely touching the slot at a face is
        /// not counted as an overlap.
        /// </summary>
        private static Vector3 BoxCastSizeOffset = Vector3.one * 0.01f;
        /// <summary>
        /// Frame of the latest check and number of checks in that frame, shared by all palettes to
        /// cap sandbox spawns per frame.
        /// </summary>
        private static int spawnFrame = -1;
        private static int spawnCnt = 0;
        /// <summary>
        /// Set for the whole run of CheckSpawn, including while it waits across frames, so further
        /// triggers are dropped rather than queued.
        /// </summary>
        private bool spawnPending;

        /// <summary>
        /// Recomputed from the spot's BrickSetHandler on each read, not cached.
        /// </summary>
        public int RemainingBrickCount
        {
            get => constructionSpot.BrickSetHandler.GetRemainingBrickCount(BrickShapeAndColor);
        }

        /// <summary>
        /// The count binding is fetched with TryGetService, so it may stay null, and the enable and
        /// disable paths check for that.
        /// </summary>
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out brickShapeAndColorBinding),
                TryGetService(out brickShapeAndColorCountToCountBinding));

            colliders = GetComponentsInChildren<Collider>(true);
            referenceBrick = GetComponentInChildren<Brick_Base>();
            // If the template's first child is named "Visual", its IntBindingVisibility is
            // destroyed at once, so that component no longer drives that child's visibility.
            if (referenceBrick != null && referenceBrick.transform.childCount > 0)
            {
                var visualTransform = referenceBrick.transform.GetChild(0);
                if (visualTransform.name == "Visual")
                {
                    var visibility = visualTransform.GetComponent<IntBindingVisibility>();
                    if (visibility != null)
                    {
                        DestroyImmediate(visibility);
                    }
                }
            }
        }

        /// <summary>
        /// Created on enable, then cancelled and nulled on disable; checks waiting across frames
        /// stop once it is cancelled, and the handlers that test for null ignore events while
        /// disabled.
        /// </summary>
        private CancellationTokenSource cts;
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            // The spot is resolved again on every enable, but the event handler is only fetched
            // when it is not already set.
            Injection.Get(out constructionSpot, this);
            if (constructionChangedEventHandler.IsNull())
            {
                Injection.Get(out constructionChangedEventHandler, this);
            }
            constructionChangedEventHandler.SpotConstructionSandboxActivated += ConstructionChangedEventHandler_SpotConstructionSandboxActivated;
            constructionChangedEventHandler.SavegameLoaded += ConstructionChangedEventHandler_SavegameLoaded;
            constructionChangedEventHandler.BrickChanged += ConstructionChangedEventHandler_BrickChanged;
            constructionChangedEventHandler.BrickRemoved += ConstructionChangedEventHandler_BrickRemoved;
            constructionChangedEventHandler.BrickTranslationStarted += ConstructionChangedEventHandler_BrickTranslationStarted;
            constructionChangedEventHandler.BrickTranslationEndedSuccessfully += ConstructionChangedEventHandler_BrickTranslationEnded;
            constructionChangedEventHandler.BrickTranslationCancelled += ConstructionChangedEventHandler_BrickTranslationCancelled;
            // Reset so that a check still waiting when the palette was disabled does not block
            // checks after re-enabling.
            spawnPending = false;
            cts = new CancellationTokenSource();
            if (brickShapeAndColorCountToCountBinding != null)
            {
                brickShapeAndColorCountToCountBinding.Changed += brickShapeAndColorCountToCountBinding_Changed;
            }
        }



        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            if (brickShapeAndColorCountToCountBinding != null)
            {
                brickShapeAndColorCountToCountBinding.Changed -= brickShapeAndColorCountToCountBinding_Changed;
            }
            constructionChangedEventHandler.SpotConstructionSandboxActivated -= ConstructionChangedEventHandler_SpotConstructionSandboxActivated;
            constructionChangedEventHandler.SavegameLoaded -= ConstructionChangedEventHandler_SavegameLoaded;
            constructionChangedEventHandler.BrickChanged -= ConstructionChangedEventHandler_BrickChanged;
            constructionChangedEventHandler.BrickRemoved -= ConstructionChangedEventHandler_BrickRemoved;
            constructionChangedEventHandler.BrickTranslationStarted -= ConstructionChangedEventHandler_BrickTranslationStarted;
            constructionChangedEventHandler.BrickTranslationEndedSuccessfully -= ConstructionChangedEventHandler_BrickTranslationEnded;
            constructionChangedEventHandler.BrickTranslationCancelled -= ConstructionChangedEventHandler_BrickTranslationCancelled;
            // The held brick is destroyed on disable, so the next check after re-enabling starts
            // from an empty slot.
            if (PaletteBrick != null)
            {
                occupiedBy.Remove(PaletteBrick);
                BrickInstantiator.TryDestroyBrickOfSpot(constructionSpot, PaletteBrick, sandboxPalette);
                PaletteBrick = null;
            }
            cts?.Cancel();
            cts = null;
        }

        private void brickShapeAndColorCountToCountBinding_Changed(IDependencyObject obj)
        {
            UpdateGhostVisibilities();
        }

        /// <summary>
        /// Any service change re-runs the spawn check with the current token.
        /// </summary>
        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            CheckSpawn(cts.Token);
        }
        /// <summary>
        /// Sandbox activation and savegame loads both re-check spawning, but only for this
        /// palette's own spot.
        /// </summary>
        private void ConstructionChangedEventHandler_SpotConstructionSandboxActivated(ConstructionSpot constructionSpot)
        {
            if (cts == null || this.constructionSpot != constructionSpot)
                return;
            CheckSpawn(cts.Token);
        }

        private void ConstructionChangedEventHandler_SavegameLoaded(ConstructionSpot constructionSpot)
        {
            if (cts == null || this.constructionSpot != constructionSpot)
                return;
            CheckSpawn(cts.Token);
        }

        /// <summary>
        /// Only bricks that currently occupy the slot are remembered; there is no spot filter here.
        /// </summary>
        private void ConstructionChangedEventHandler_BrickTranslationStarted(ConstructionSpot constructionSpot, Brick brick)
        {
            if (occupiedBy.Contains(brick))
            {
                translatedOccupyingBrick = brick;
            }
        }

        private void ConstructionChangedEventHandler_BrickTranslationEnded(ConstructionSpot constructionSpot, Brick brick)
        {
            if (this.constructionSpot != constructionSpot)
                return;
            if (translatedOccupyingBrick == brick)
            {
                translatedOccupyingBrick = null;
            }
        }
        /// <summary>
        /// A cancelled move returns an occupying brick to the slot, so a different palette brick
        /// spawned in the meantime is destroyed and the returned brick is adopted again. The
        /// finally block clears the field and refreshes counts even on the early return.
        /// </summary>
        private void ConstructionChangedEventHandler_BrickTranslationCancelled(ConstructionSpot constructionSpot, Brick brick)
        {
            if (this.constructionSpot != constructionSpot)
                return;
            if (brick != translatedOccupyingBrick)
                return;
            try
            {
                if (PaletteBrick != null)
                {
                    if (PaletteBrick == brick)
                    {
                        // removal or adding of other bricks have already handled state changes
                        return;
                    }
                    // Remove old one
                    occupiedBy.Remove(PaletteBrick);
                    BrickInstantiator.TryDestroyBrickOfSpot(constructionSpot, PaletteBrick);
                }
                // Re-added so that UpdatePaletteBrick can find it as the only occupant and mark it
                // InPalette again.
                occupiedBy.AddDistinct(translatedOccupyingBrick);

                UpdatePaletteBrick();
            }
            finally
            {
                translatedOccupyingBrick = null;
                constructionSpot.BrickSetHandler.SetPaletteChanged(BrickShapeAndColor);
            }
        }

        private void ConstructionChangedEventHandler_BrickChanged(ConstructionSpot constructionSpot, Brick brick, bool wasPlaceable, bool isPlaceable)
        {
            if (this.constructionSpot != constructionSpot)
                return;
            // Changes to bricks that do not occupy the slot are ignored.
            if (occupiedBy.Contains(brick))
            {
                // Overlap with brick that was changed and still overlaps at potentially new location (we don't know the original location)
                CheckSpawn(cts.Token);
            }
        }

        private void ConstructionChangedEventHandler_BrickRemoved(ConstructionSpot constructionSpot, Brick brick)
        {
            if (this.constructionSpot != constructionSpot)
                return;
            if (brick.InPalette)
            {
                // Brick removed from palette state, but is not removed entirely from game
                return;
            }
            // Also reacts when a palette-sourced brick of this kind is removed anywhere at the
            // spot, because that raises the remaining count and may allow a spawn. The removed
            // brick is passed as ignoreBrick so that its collider, if the overlap test still finds
            // it, does not block the spawn.
            if (occupiedBy.Contains(brick) || (brick.Source == Brick.BrickSource.Palette && brick.ShapeAndColor == BrickShapeAndColor))
            {
                // Overlapping brick removed, check for new overlap
                occupiedBy.Remove(brick);
                UpdatePaletteBrick();
                CheckSpawn(cts.Token, ignoreBrick: brick);
            }
        }

        /// <summary>
        /// Works in two steps: first it releases PaletteBrick once it no longer matches the
        /// template's pose under the rotational-symmetry comparer, then it adopts the only occupant
        /// if there is exactly one and it matches in shape, colour and pose. With zero or several
        /// occupants, nothing is adopted.
        /// </summary>
        private void UpdatePaletteBrick()
        {
            if (AppStateHandler.ApplicationQuitting)
                return;
            // Remove brick from palette because it is no longer in the palette position
            if (PaletteBrick != null && !ConstructionMatcher.rotationalSymmetryEqualityComparer.Equals(PaletteBrick, referenceBrick))
            {
                // Once InPalette is cleared, GetRemainingBrickCount subtracts this brick, since it
                // only counts palette-sourced bricks that are not InPalette.
                PaletteBrick.InPalette = false;
                PaletteBrick = null;
                if (sandboxPalette)
                {
                    TelroDex.Unlockables.RewardProfile.instance.Reward(Config_Lego.SandboxBrickUsed_AchievementReward);
                }
            }

            if (occupiedBy.Count == 1)
            {
                // Already has one brick and no bricks are marked as "InPalette", so update accordingly
                var brick = occupiedBy[0];
                if (brick.ShapeAndColor != BrickShapeAndColor)
                {
                    // Brick is already at the actual position of another palette that is not up to date
                    return;
                }
                if (ConstructionMatcher.rotationalSymmetryEqualityComparer.Equals(brick, referenceBrick))
                {
                    // No states changed (same brick, same position as before)
                    if (!brick.InPalette)
                    {
                        brick.InPalette = true;
                        PaletteBrick = brick;
                    }
                    if (PaletteBrick != brick)
                    {
                        Debug.LogError("Brick marked as \"InPalette\" but not set as paletteBrick reference", this);
                    }
                }
            }
        }

        /// <summary>
        /// Being async void, it runs synchronously up to its first await. In sandbox mode, once
        /// this frame has already reached MaxSpawnAmountPerFrame checks, it yields until a later
        /// frame or until cancellation; for example, with a limit of 5, the sixth palette checking
        /// in one frame waits. After the wait, it tests again for quitting, cancellation and a
        /// cleared spawnPending before doing any work.
        /// </summary>
        private async void CheckSpawn(CancellationToken token, Brick ignoreBrick = null)
        {
            if (spawnPending)
                return;
            spawnPending = true;
            if (constructionSpot.SandboxModeOn)
            {
                // Limit spawns per frame (in case brick count is adjusted for debugging)
                while (Time.frameCount == spawnFrame
                    && spawnCnt >= Config_Lego.MaxSpawnAmountPerFrame
                    && !token.IsCancellationRequested)
                {
                    FrameRateController.RequestHighFPSForSeconds(0.3f);
                    await Task.Yield();
                }
            }
            if (AppStateHandler.ApplicationQuitting)
                return;
            if (token.IsCancellationRequested)
                return;
            if (!spawnPending)
                return;

            // The counter restarts on each new frame and counts every check that gets this far,
            // not only actual spawns.
            if (Time.frameCount != spawnFrame)
            {
                spawnFrame = Time.frameCount;
                spawnCnt = 0;
            }
            spawnCnt++;
            bool canSpawn = true;
            try
            {
                if (checkSpawnOverlap)
                {
                    occupiedBy.Clear();

                    using (TordeRelProfiling.Profile("CheckSpawnOverlap"))
                    {
                        bool cancelSpawn = false;
                        for (int i = 0; i < colliders.Length; i++)
                        {
                            var bounds = colliders[i].bounds;
                            // Results go into the shared RaycastCache.colliders buffer, and only
                            // the first numCollisions entries are valid.
                            var numCollisions = Physics.OverlapBoxNonAlloc(
                                    bounds.center,
                                    (bounds.size / 2) - BoxCastSizeOffset,
                                    RaycastCache.colliders,
                                    Quaternion.identity,
                                    Config_Lego.BrickLayerMask);
                            for (int j = 0; j < numCollisions; j++)
                            {
                                var brick = RaycastCache.colliders[j].GetComponentInParent<Brick>();
                                if (brick == ignoreBrick)
                                    continue;
                                // Any hit other than ignoreBrick prevents spawning; only non-brick
                                // hits also cancel it and clear out the occupants.
                                canSpawn = false;
                                if (brick == null)
                                {
                                    // Do not allow to spawn if anything is blocking the area
                                    cancelSpawn = true;
                                }
                                else
                                {
                                    occupiedBy.AddDistinct(brick);
                                }
                            }
                        }
                        if (cancelSpawn)
                        {
                            // Destroy everything that was already spawned during a cancelled spawn, so the
                            // palette is completely deactivated during that time
                            occupiedBy.ForEach(x => BrickInstantiator.TryDestroyBrickOfSpot(constructionSpot, x));
                        }
                        else
                        {
                            if (occupiedBy.Count > 1 && PaletteBrick != null)
                            {
                                // Destroy original brick, if we found another brick (either different one, or palette state was not handled properly)
                                occupiedBy.Remove(PaletteBrick);
                                BrickInstantiator.TryDestroyBrickOfSpot(constructionSpot, PaletteBrick);
                                PaletteBrick = null;
                            }
                        }
                        UpdatePaletteBrick();
                    }
                }
                else
                {
                    // The palette brick is taken out first, so it is only re-added if
                    // UpdatePaletteBrick keeps it.
                    if (PaletteBrick != null)
                    {
                        occupiedBy.Remove(PaletteBrick);
                    }
                    UpdatePaletteBrick();
                    if (PaletteBrick != null)
                    {
                        occupiedBy.AddDistinct(PaletteBrick);
                    }
                    canSpawn = PaletteBrick == null;
                }

                // When nothing remains, for example because a sandbox limit has been reached, any
                // held palette brick is destroyed and nothing is spawned.
                if (constructionSpot.BrickSetHandler.GetRemainingBrickCount(BrickShapeAndColor) <= 0)
                {
                    if (PaletteBrick != null)
                    {
                        // Delete bricks (for sandbox palette)
                        occupiedBy.Remove(PaletteBrick);
                        BrickInstantiator.TryDestroyBrickOfSpot(constructionSpot, PaletteBrick);
                        PaletteBrick = null;
                    }
                    return;
                }
                if (!canSpawn)
                {
                    return;
                }

                // The template pose is converted into spot-local space: the position is rounded to
                // integers and aligned to the grid, and the rotation is reduced to its yaw
                // relative to the spot.
                var position = LegoGrid.AlignWithGrid(Vector3Int.RoundToInt(constructionSpot.transform.InverseTransformPoint(referenceBrick.transform.position)));
                var rotation = LegoGrid.AlignRotation((Quaternion.Inverse(constructionSpot.transform.rotation) * referenceBrick.transform.rotation).eulerAngles.y);
                // Registry change notifications are suppressed while the brick is created. The new
                // brick starts as invalid and is added to occupiedBy so that UpdatePaletteBrick
                // adopts it straight away as the palette brick.
                using (constructionSpot.BrickRegistry.Elements.SurpressChangeHandle())
                {
                    BrickInstantiator.TryInstantiateBrickAtSpot(
                        constructionSpot: constructionSpot,
                        sandboxMode: constructionSpot.SandboxModeOn,
                        brickShapeAndColor: BrickShapeAndColor,
                        constructionSpotSpacePosition: position,
                        constructionSpotSpaceRotation: rotation,
                        brickValid: false,
                        out var brick);
                    occupiedBy.AddDistinct(brick);
                }
                UpdatePaletteBrick();
            }
            finally
            {
                // Runs on every early return inside try as well, so notifications still go out and
                // spawnPending is always released.
                SetChanged();
                constructionSpot.BrickSetHandler.SetPaletteChanged(BrickShapeAndColor);
                spawnPending = false;
            }
        }
    }
}
