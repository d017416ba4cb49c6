/*
 * Relays construction edits on the selected spot to other components through its own events, each
 * tagged with the spot. As the selection changes it moves its subscriptions to the new spot's
 * BrickRegistry. It converts registry adds and removes, translator and rotator callbacks,
 * serializer load notifications and no-build-volume updates into these events. Each add, remove or
 * change event is followed by AfterBrickGraphUpdated. A registry ElementsChanged raises
 * SpotConstructionChanged at once and SpotConstructionChangedLate in the next LateUpdate. During a
 * savegame load, per-brick adds and removes are held back, and SavegameLoaded plus
 * AfterBrickGraphUpdated fire when the load ends.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;
using TelroDex.Grid;

namespace TelroDex
{
    /// <summary>
    /// Unity runs this component's event functions, LateUpdate included, before those of scripts
    /// with a higher execution order in the same frame.
    /// </summary>
    [DefaultExecutionOrder(-499)]
    public class ConstructionChangedEventHandler : InitializationBehaviour
    {
        [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding;
        [SerializeField] private string selectedConstructionSpotBindingName;

        
        [Injected] private BrickTranslator2 brickTranslator;
        [Injected] private BrickRotator brickRotator;
        
        /// <summary>
        /// Holds the spot whose registry is subscribed, because the change callback ignores its
        /// before argument and is first called with null.
        /// </summary>
        private ConstructionSpot currentRegisteredSpot;
        private ConstructionsProfile constructionsProfile;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
                GetService(out brickTranslator),
                GetService(out brickRotator),
                GetService(out constructionsProfile));
        }
        
        public delegate void SpotCallback(ConstructionSpot constructionSpot);

        public event SpotCallback SpotConstructionChanged;
        public event SpotCallback SpotConstructionChangedLate;
        public event SpotCallback SpotConstructionSandboxActivated;
        public event SpotCallback SavegameLoaded;

        public delegate void SpotBrickCallback(ConstructionSpot constructionSpot, Brick brick);
        public event SpotBrickCallback BrickAdded;
        public event SpotBrickCallback BrickRemoved;

        public delegate void SpotBrickChangedCallback(ConstructionSpot constructionSpot, Brick brick, bool wasPlaceable, bool isPlaceable);
        public event SpotBrickChangedCallback BrickChanged;
        public event SpotBrickCallback BrickTranslationCancelled;
        public event SpotBrickCallback BrickTranslationStarted;
        public event SpotBrickCallback BrickTranslationEndedSuccessfully;

        public event SpotCallback AfterBrickGraphUpdated;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            constructionsProfile.SlotSandboxChanged += ConstructionsProfile_SlotSandboxChanged;

            selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;
            // Subscribes to the spot that may already be selected before this handler was
            // attached.
            SelectedConstructionSpotBinding_DataChanged(null, selectedConstructionSpotBinding.Data);

            brickTranslator.TranslateStarted += BrickTranslator_TranslateStarted;
            brickTranslator.TranslateUpdated += BrickTranslator_TranslateUpdated;
            brickTranslator.TranslateEnded += BrickTranslator_TranslateEnded;

            brickRotator.BricksRotated += BrickRotator_BricksRotated;

            ConstructionSerializer.RuntimeLoadSerializedConstructionBegan += ConstructionSerializer_RuntimeLoadSerializedConstructionBegan;
            ConstructionSerializer.RuntimeLoadSerializedConstructionEnded += ConstructionSerializer_RuntimeLoadSerializedConstructionEnded;

            NoBuildVolumeIntersectionUpdater.NoBuildVolumeIntersectionUpdated += NoBuildVolumeIntersectionUpdater_NoBuildVolumeIntersectionUpdated;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            constructionsProfile.SlotSandboxChanged -= ConstructionsProfile_SlotSandboxChanged;
            
            selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;
            // Passing null unhooks the current registry and clears currentRegisteredSpot.
            SelectedConstructionSpotBinding_DataChanged(null, null);

            if (brickTranslator != null)
            {
                brickTranslator.TranslateStarted -= BrickTranslator_TranslateStarted;
                brickTranslator.TranslateUpdated -= BrickTranslator_TranslateUpdated;
                brickTranslator.TranslateEnded -= BrickTranslator_TranslateEnded;
            }

            if (brickRotator != null)
            {
                brickRotator.BricksRotated -= BrickRotator_BricksRotated;
            }

            ConstructionSerializer.RuntimeLoadSerializedConstructionBegan -= ConstructionSerializer_RuntimeLoadSerializedConstructionBegan;
            ConstructionSerializer.RuntimeLoadSerializedConstructionEnded -= ConstructionSerializer_RuntimeLoadSerializedConstructionEnded;

            NoBuildVolumeIntersectionUpdater.NoBuildVolumeIntersectionUpdated -= NoBuildVolumeIntersectionUpdater_NoBuildVolumeIntersectionUpdated;
        }

        private void ConstructionsProfile_SlotSandboxChanged(string spotName, string slotName)
        {
            if (selectedConstructionSpotBinding.Data.name != spotName)
                return;

            SpotConstructionSandboxActivated?.Invoke(selectedConstructionSpotBinding.Data);
        }

        private void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
        {
            if (currentRegisteredSpot != null)
            {
                var reg = currentRegisteredSpot.BrickRegistry;
                reg.ElementsChanged -= ConstructionChanged;
                reg.ElementAdded -= OnBrickAdded;
                reg.ElementRemoved -= OnBrickRemoved;
            }

            currentRegisteredSpot = after;

            if (currentRegisteredSpot != null)
            {
                var reg = currentRegisteredSpot.BrickRegistry;
                reg.ElementsChanged += ConstructionChanged;
                reg.ElementAdded += OnBrickAdded;
                reg.ElementRemoved += OnBrickRemoved;
            }
        }

        private void ConstructionChanged()
        {
            SpotConstructionChanged?.Invoke(currentRegisteredSpot);
            SetChanged();

            // Defers SpotConstructionChangedLate to LateUpdate.
            dirty = true;
        }

        private bool dirty;

        private void LateUpdate()
        {
            if (!dirty) return;
            dirty = false;

            // Fires once per frame however many ElementsChanged calls came in during that frame.
            SpotConstructionChangedLate?.Invoke(currentRegisteredSpot);
        }

        /// <summary>
        /// Passes the translator's placeability flags through for each moved brick.
        /// </summary>
        private void BrickTranslator_TranslateUpdated(IEnumerable<Brick> bricks, bool wasPlaceable, bool isPlaceable)
        {
            foreach (Brick brick in bricks)
            {
                OnBrickChanged(brick, wasPlaceable, isPlaceable);
            }
        }

        private void BrickTranslator_TranslateStarted(IEnumerable<Brick> bricks)
        {
            ConstructionSpot constructionSpot = selectedConstructionSpotBinding.Data;
            foreach (Brick brick in bricks)
            {
                BrickTranslationStarted?.Invoke(constructionSpot, brick);
            }
        }

        private void BrickTranslator_TranslateEnded(IEnumerable<Brick> bricks, bool cancelled)
        {
            ConstructionSpot constructionSpot = selectedConstructionSpotBinding.Data;
            foreach (Brick brick in bricks)
            {
                // Reports the change before the cancelled or success event, so listeners refresh
                // before they learn the outcome.
                OnBrickChanged(brick, true, true);
                if (cancelled)
                {
                    BrickTranslationCancelled?.Invoke(constructionSpot, brick);
                }
                else
                {
                    BrickTranslationEndedSuccessfully?.Invoke(constructionSpot, brick);
                }
            }
        }

        private void BrickRotator_BricksRotated(IEnumerable<Brick> bricks)
        {
            foreach (Brick brick in bricks)
            {
                OnBrickChanged(brick, true, true);
            }
        }

        /// <summary>
        /// Static, like the serializer events that set it, so all instances share the load state.
        /// </summary>
        private static bool isLoadingSavegame;

        private void ConstructionSerializer_RuntimeLoadSerializedConstructionBegan(ConstructionSpot spot)
        {
            isLoadingSavegame = true;
        }

        private void ConstructionSerializer_RuntimeLoadSerializedConstructionEnded(ConstructionSpot spot)
        {
            isLoadingSavegame = false;

            // One bulk notification takes the place of the per-brick events held back during the
            // load.
            SavegameLoaded?.Invoke(spot);
            AfterBrickGraphUpdated?.Invoke(spot);
        }

        private void NoBuildVolumeIntersectionUpdater_NoBuildVolumeIntersectionUpdated(Brick brick)
        {
            OnBrickChanged(brick, true, true);
        }

        private void OnBrickAdded(Brick brick)
        {
            // Adds raised while a savegame loads are held back; SavegameLoaded covers them.
            if (isLoadingSavegame) return;

            var spot = selectedConstructionSpotBinding.Data;
            BrickAdded?.Invoke(spot, brick);
            AfterBrickGraphUpdated?.Invoke(spot);
        }

        private void OnBrickRemoved(Brick brick)
        {
            if (isLoadingSavegame) return;

            var spot = selectedConstructionSpotBinding.Data;
            BrickRemoved?.Invoke(spot, brick);
            AfterBrickGraphUpdated?.Invoke(spot);
        }

        /// <summary>
        /// Uses the binding's current spot rather than currentRegisteredSpot.
        /// </summary>
        private void OnBrickChanged(Brick brick, bool wasPlaceable, bool isPlaceable)
        {
            var spot = selectedConstructionSpotBinding.Data;
            BrickChanged?.Invoke(spot, brick, wasPlaceable, isPlaceable);
            AfterBrickGraphUpdated?.Invoke(spot);
        }
    }
}
