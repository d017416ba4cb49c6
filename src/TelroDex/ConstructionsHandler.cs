/*
 * Singleton that sits between construction spots and the ConstructionsProfile savegame store.
 * Loading picks a serialized construction from the profile by load order, can fall back to the
 * spot's "Default" construction, and passes it to ConstructionSerializer. Saving serializes the
 * spot's current bricks, adds the finished flag and the meta data handlers' output, writes it
 * through the profile and selects the slot. SetSavegameFinishedState keeps the stored finished
 * flag in step with the spot, and IsDefaultBridgeLoaded compares the spot's bricks with its
 * default construction. Every method relies on savegameProfile, which AwakeEx resolves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionsHandler : SingletonInitializationBehaviour<ConstructionsHandler>
    {
        [Injected]
        private ConstructionsProfile savegameProfile;
        protected override IEnumerable AwakeEx() {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out savegameProfile)
            );
        }
        
        
        public string GetSavegameSlotName(ConstructionSpot spot)
        {
            // Unity's bool conversion of objects also treats a destroyed spot as missing.
            if (!spot)
            {
                return null;
            }
            
            return savegameProfile.GetSelectedSlot(spot);
        }

        public void SelectSavegameSlot(ConstructionSpot spot, string constructionName)
        {
            if (!spot)
            {
                return;
            }

            savegameProfile.SetSelectedSlot(spot, constructionName);
        }

        /// <summary>
        /// setSlot stores the slot as selected, and fallbackToDefault loads the spot's "Default"
        /// construction when nothing usable is saved.
        /// </summary>
        public void LoadSavegameIntoSpot(ConstructionSpot spot, string constructionName, ConstructionsProfile.ConstructionLoadOrder loadOrder, bool setSlot = false, bool fallbackToDefault = false)
        {
            if (string.IsNullOrWhiteSpace(constructionName))
            {
                Debug.LogError("[ConstructionsHandler] LoadSavegameIntoSpot constructionName invalid");
                return;
            }
            
            if (setSlot)
            {
                // The slot is selected before the lookup, so it stays selected even if nothing is
                // found.
                SelectSavegameSlot(spot, constructionName);
            }
            
            var construction = savegameProfile.GetConstructionSpotSavegame(spot, constructionName, loadOrder);
            
            // A saved construction with zero bricks is handled like a missing one.
            if (construction == null || construction.Bricks.Count == 0)
            {
                if (!fallbackToDefault)
                {
                    return;
                }

                // "Default" may also be missing. The null is then passed on, and the serializer
                // just clears the spot.
                construction = spot.ConstructionSpotConstructions.GetConstruction("Default");
            }

            // The sandbox flag is read for the loaded construction's own name. A last-finished
            // copy is named by the profile's last-finished slot, so that slot's flag is used.
            var sandboxMode = construction != null && savegameProfile.IsSandboxModeOn(spot, construction.Name);
            
            ConstructionSerializer.RuntimeLoadSerializedConstruction(construction, spot, sandboxMode);
        }
        
        /// <summary>
        /// True when no slot is selected, false when the selected slot is in sandbox mode.
        /// Otherwise it compares the spot's bricks with the "Default" construction, or checks for
        /// deletable bricks when there is no default.
        /// </summary>
        public bool IsDefaultBridgeLoaded(ConstructionSpot spot)
        {
            var constructions = spot.ConstructionSpotConstructions;
            
            var savegameName = GetSavegameSlotName(spot);

            if (string.IsNullOrWhiteSpace(savegameName))
            {
                return true;
            }
            
            if (savegameProfile.IsSandboxModeOn(spot, savegameName))
            {
                return false;
            }
            
            if (!constructions.HasConstruction("Default"))
            {
                // Without a default construction, the spot counts as default only if it holds no
                // brick that allows deletion.
                return spot.GetSerializableBricks().Where(x => x.AllowDeletion).Count() == 0;
            }

            // The name is left empty because only the bricks are compared.
            SerializedConstruction c = ConstructionSerializer.CreateSerializedConstruction(spot.GetSerializableBricks(), "");
            // True when the matcher's intersection count equals the spot's brick count. For
            // example, 7 spot bricks that all match the default give 7 == 7.
            if (ConstructionMatcher.GetIntersectingBricksCount(constructions.GetConstruction("Default").Bricks, c.Bricks) == c.Bricks.Count)
            {
                return true;
            }
            return false;
        }

        

        public void SetSavegameFinishedState(ConstructionSpot spot, string constructionName)
        {
            if (string.IsNullOrWhiteSpace(constructionName))
            {
                Debug.LogError("[ConstructionsHandler] SetSavegameFinishedState constructionName invalid");
                return;
            }
            
            if (spot == null)
            {
                Debug.LogError("[ConstructionsHandler] SetSavegameFinishedState Spot null");
                return;
            }

            // The spot's finished binding is the source of truth that the stored flag is brought
            // in line with.
            var isFinished = spot.ConstructionFinishedBinding.Data;

            var sandboxModeOn = spot.SandboxModeOn;
            // SlotSaved means only the named slot is read, with no last-finished fallback.
            var loadedConstruction = savegameProfile.GetConstructionSpotSavegame(spot, constructionName, ConstructionsProfile.ConstructionLoadOrder.SlotSaved);

            if (loadedConstruction == null)
            {
                return;
            }

            // The profile is written only when the stored flag has to flip, and an unchanged flag
            // returns early.
            if (isFinished)
            {
                // Set to finished
                if (loadedConstruction.Finished)
                {
                    return;
                }
                
                loadedConstruction.Finished = true;
                // Saving a finished construction also refreshes the profile's last-finished copy,
                // except for micro spots.
                savegameProfile.SaveConstructionSpotSavegame(spot, loadedConstruction, sandboxModeOn);
            }
            else
            {
                // Check if is not finished
                if (!loadedConstruction.Finished)
                {
                    return;
                }
                
                // Check for changes
                var spotBricks = spot.GetSerializableBricks();
                // A finished save is kept finished while all its bricks still match the spot. For
                // example, 10 saved bricks that all intersect the spot's bricks give 10 == 10 and
                // return.
                if (ConstructionMatcher.GetIntersectingBricksCount(loadedConstruction.Bricks, spotBricks) == loadedConstruction.Bricks.Count)
                {
                    return;
                }
                
                // Save finished state
                loadedConstruction.Finished = false;
                savegameProfile.SaveConstructionSpotSavegame(spot, loadedConstruction, sandboxModeOn);
            }
            
        }
        
        /// <summary>
        /// The spot's current bricks, finished flag and meta data are written under
        /// constructionName, and that slot becomes the spot's selected slot.
        /// </summary>
        public void SaveCurrentBridgeIntoSlot(ConstructionSpot spot, string constructionName)
        {
            if (string.IsNullOrWhiteSpace(constructionName))
            {
                Debug.LogError("[ConstructionsHandler] SaveCurrentBridgeIntoSlot constructionName invalid");
                return;
            }
            
            if (spot == null)
            {
                Debug.LogError("[ConstructionsHandler] SaveCurrentBridgeIntoSlot Spot null");
                return;
            }
            
            var serializedConstruction = ConstructionSerializer.CreateSerializedConstruction(spot.GetSerializableBricks(), constructionName);
            serializedConstruction.Finished = spot.ConstructionFinishedBinding.Data;
            
            // Meta data must be attached before saving, because saving converts the construction
            // to binary.
            SaveSpotMetaDataToSerializedConstruction(spot, serializedConstruction);
            savegameProfile.SaveConstructionSpotSavegame(spot, serializedConstruction, spot.SandboxModeOn);
            // The slot is selected only after a successful write path. The earlier returns change
            // nothing.
            SelectSavegameSlot(spot, constructionName);
        }

        private void SaveSpotMetaDataToSerializedConstruction(ConstructionSpot spot, SerializedConstruction construction)
        {
            var metaDataHandler = spot.GetComponent<RegistryComponent<ISpotConstructionMetaDataHandler>>();

            if (metaDataHandler == null)
            {
                return;
            }
            
            // Existing entries are kept. A handler that declines to serialize leaves its earlier
            // data, and a later handler with the same HandlerId overwrites an earlier one.
            construction.MetaData ??= new Dictionary<string, byte[]>();
            foreach (var handler in metaDataHandler.Elements)
            {
                if (handler.Serialize(spot, construction.Finished, out var data))
                {
                    construction.MetaData[handler.HandlerId] = data;
                }
            }
        }
    }
}
