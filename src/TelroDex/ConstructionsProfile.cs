/*
 * Profile data handler that keeps every spot's saved constructions in one
 * SerializedLevelsConstructions tree, written and read as protobuf through
 * ProtoBufModelsSerializer. Each spot, keyed by its PointOfInterest name, has a level entry
 * holding its selected slot name and a list of slot entries. Slot entries are keyed
 * "spotName.slotName" and hold a construction's binary data, a timestamp and a sandbox flag.
 * Lookups create missing level and slot entries on demand, so reads also grow the tree. Saving a
 * finished construction also copies it into the "LV" last-finished slot, which the fallback load
 * orders read. CreateInitialProfile or a successful Deserialize must run before any lookup.
 */
using System;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using ProtoBuf;
using ProtoBuf.Meta;
using ProtoBuf.UnityDataTypes;
using UnityEngine;

namespace TelroDex
{
    public class ConstructionsProfile : AProfileDataHandler
    {
        public override string ProfileDataHandlerId => "ConstructionSpotSave";
        
        /// <summary>
        /// Slot name of the last-finished copy, stored per spot under the key "spotName.LV".
        /// </summary>
        static string LastFinishedConstructionSlotName = "LV";

        private SerializedLevelsConstructions serializedLevelConstructions;

        /// <summary>
        /// Invoked before the tree is written, so changes made by its listeners are part of the
        /// serialized bytes.
        /// </summary>
        public event System.Action BeforeSerialize;
        public event System.Action<string> SpotConstructionChanged;
        /// <summary>
        /// Arguments are the spot name, the previously selected slot and the new slot.
        /// </summary>
        public event System.Action<string, string, string> SpotSlotChanged;
        /// <summary>
        /// Arguments are the spot name and the slot whose sandbox flag changed.
        /// </summary>
        public event System.Action<string, string> SlotSandboxChanged;
        
        /// <summary>
        /// Each name lists, in order, the sources a load tries.
        /// SlotSavedIfFinished_LastFinished_SlotSaved ends with the unfinished slot, while
        /// SlotSavedIfFinished_LastFinished_Null ends with null.
        /// </summary>
        public enum ConstructionLoadOrder
        {
            SlotSaved,
            SlotSavedIfFinished_LastFinished_SlotSaved,
            SlotSavedIfFinished_Null,
            SlotSavedIfFinished_LastFinished_Null,
        }
        
        public override void ClearData()
        {
            CreateInitialProfile();
        }

        public override void CreateInitialProfile() {
            serializedLevelConstructions = new SerializedLevelsConstructions();
        }


        public override byte[] Serialize()
        {
            BeforeSerialize?.Invoke();
			// A failed status is only logged, and whatever bytes the serializer produced are still
			// returned.
			var status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, serializedLevelConstructions, null, false, out var bytes);
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				Debug.LogError($"[ConstructionsProfile] Error serializing SerializedLevelContainer!\n{status}");
			}

			return bytes;
        }

        public override void Deserialize(byte[] data)
        {
			// On failure the whole tree is replaced by an empty profile, so every spot's saves are
			// gone from memory.
			var status = ProtoBufModelsSerializer.Deserialize<SerializedLevelsConstructions>(Config_Lego.ProfileSerializer, data, out serializedLevelConstructions, out var header);
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				Debug.LogError($"[ConstructionsProfile] Error deserializing SerializedLevelsConstructions! (Creating default)\n{status}");

				CreateInitialProfile();
			}
        }

        /// <summary>
        /// Looking up a slot creates it, so this query adds empty entries to the profile. It returns
        /// false if the name is empty and no slot is selected.
        /// </summary>
        public bool HasConstructionSaved(ConstructionSpot spot, string constructionName)
        {
            var spotName = GetSpotName(spot);
            var savedConstruction = GetOrCreateSerializedLevelConstruction(spotName, constructionName);
            return savedConstruction != null && savedConstruction.Valid;
        }

        /// <summary>
        /// allowOverrideLastFinished lets a caller keep a finished save from replacing the
        /// last-finished copy. Micro spots never replace it.
        /// </summary>
        public void SaveConstructionSpotSavegame(ConstructionSpot spot, SerializedConstruction construction, bool sandboxMode, bool allowOverrideLastFinished = true)
        {
            var spotName = GetSpotName(spot);
            
            // An empty construction name resolves to the spot's selected slot. Null is returned
            // only if neither is set.
            var savedConstruction = GetOrCreateSerializedLevelConstruction(spotName, construction.Name);
            if (savedConstruction == null)
            {
                Debug.LogError($"[ConstructionsProfile] No slot to save construction for spot '{spotName}'!");
                return;
            }
            
            // The slot data is encoded before the name swap below, so it keeps the construction's
            // own name.
            var data = construction.ToBinary();

            // One timestamp is shared by the slot and its last-finished copy.
            var constructionTimeStamp = DateTime.Now.Ticks;
            
            savedConstruction.ConstructionData = data;
            savedConstruction.TimeStamp = constructionTimeStamp;
            savedConstruction.Sandbox = sandboxMode;
            
            // Save a copy to the last finished slot
            allowOverrideLastFinished &= !spot.IsMicroSpot;

            if (allowOverrideLastFinished && construction.Finished)
            {
                var lastFinishedConstruction = 
                    GetOrCreateSerializedLevelConstruction(spotName, LastFinishedConstructionSlotName);

                var oldConstructionSaveName = construction.Name;

                // The name is swapped only for encoding and then restored, so the copy loads with
                // the name "LV" while the caller's object is left unchanged.
                construction.Name = LastFinishedConstructionSlotName;
                data = construction.ToBinary();
                construction.Name = oldConstructionSaveName;
                
                lastFinishedConstruction.ConstructionData = data;
                lastFinishedConstruction.TimeStamp = constructionTimeStamp;
                lastFinishedConstruction.Sandbox = sandboxMode;
            }
            
            SpotConstructionChanged?.Invoke(spotName);
            this.SetChanged();
        }

        public SerializedConstruction GetConstructionSpotSavegame(ConstructionSpot spot, string constructionName, ConstructionLoadOrder loadType)
        {
            return GetConstructionSpotSavegame(GetSpotName(spot), constructionName, loadType);
        }
        
        /// <summary>
        /// Even a read creates the level and slot entries if they are missing.
        /// </summary>
        public SerializedConstruction GetConstructionSpotSavegame(string spotName, string constructionName, ConstructionLoadOrder loadType)
        {
            var constructionSavegame = GetOrCreateSerializedLevelConstruction(spotName, constructionName);

            switch (loadType)
            {
                case ConstructionLoadOrder.SlotSaved:
                {
                    // A missing entry (null) and an invalid entry both fail this pattern.
                    if (constructionSavegame is not {Valid:true})
                    {
                        return null;
                    }

                    return constructionSavegame.ConstructionData.FromBinary();
                }
                case ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_SlotSaved:
                {
                    if (constructionSavegame is not {Valid:true})
                    {
                        // Cannot be null, because the last-finished slot name is never blank.
                        var lastSavegame = GetOrCreateSerializedLevelConstruction(spotName, LastFinishedConstructionSlotName);
                        if (lastSavegame.Valid)
                        {
                            return lastSavegame.ConstructionData.FromBinary();
                        }
                        
                        return null;
                    }
                    
                    var savedConstruction = constructionSavegame.ConstructionData.FromBinary();
                    // An unfinished save yields the last-finished copy when one is valid, and
                    // otherwise the unfinished save itself.
                    if (!savedConstruction.Finished)
                    {
                        
                        var lastSavegame = GetOrCreateSerializedLevelConstruction(spotName, LastFinishedConstructionSlotName);
                        if (lastSavegame.Valid)
                        {
                            return lastSavegame.ConstructionData.FromBinary();
                        }

                        return savedConstruction;
                    }
                    
                    return savedConstruction;
                }
                case ConstructionLoadOrder.SlotSavedIfFinished_Null:
                {
                    // Only a valid, finished save is returned. Every other case gives null, with
                    // no last-finished fallback.
                    if (constructionSavegame is not {Valid:true})
                    {
                        return null;
                    }
                    
                    var savedConstruction = constructionSavegame.ConstructionData.FromBinary();
                    if (!savedConstruction.Finished)
                    {
                        return null;
                    }

                    return savedConstruction;
                }
                case ConstructionLoadOrder.SlotSavedIfFinished_LastFinished_Null:
                {
                    // Missing save: the last-finished copy, or null. An unfinished save: the
                    // last-finished copy, or null. Only a finished save is returned as is.
                    if (constructionSavegame is not {Valid:true})
                    {
                        var lastSavegame = GetOrCreateSerializedLevelConstruction(spotName, LastFinishedConstructionSlotName);
                        if (lastSavegame.Valid)
                        {
                            return lastSavegame.ConstructionData.FromBinary();
                        }
                        
                        return null;
                    }
                    
                    var savedConstruction = constructionSavegame.ConstructionData.FromBinary();
                    if (!savedConstruction.Finished)
                    {
                        
                        var lastSavegame = GetOrCreateSerializedLevelConstruction(spotName, LastFinishedConstructionSlotName);
                        if (lastSavegame.Valid)
                        {
                            return lastSavegame.ConstructionData.FromBinary();
                        }

                        return null;
                    }
                    
                    return savedConstruction;
                }
                default:
                {
                    return null;
                }
            }
        }
        
        public bool IsSandboxModeOn(ConstructionSpot spot, string slot)
        {
            return IsSandboxModeOn(GetSpotName(spot), slot);
        }

        /// <summary>
        /// The lookup creates a missing slot entry, and a missing or blank slot name reads as
        /// false.
        /// </summary>
        public bool IsSandboxModeOn(string spotName, string slot)
        {
            var serializedLevelConstruction = GetOrCreateSerializedLevelConstruction(spotName, slot);
            return serializedLevelConstruction != null && serializedLevelConstruction.Sandbox;
        }

        public void ToggleSandboxModeOnSlot(ConstructionSpot spot, string slot, bool on)
        {
            ToggleSandboxModeOnSlot(GetSpotName(spot), slot, on);
        }

        public void ToggleSandboxModeOnSlot(string spotName, string slot, bool on)
        {
            var serializedLevelConstruction = GetOrCreateSerializedLevelConstruction(spotName, slot);
            
            // Only a real change sets the flag and raises SlotSandboxChanged, so toggling to the
            // current value is silent.
            if (serializedLevelConstruction == null || serializedLevelConstruction.Sandbox == on)
            {
                return;
            }

            serializedLevelConstruction.Sandbox = on;
            SlotSandboxChanged?.Invoke(spotName, slot);
        }
        
        public string GetSelectedSlot(ConstructionSpot spot) => GetSelectedSlot(GetSpotName(spot));
        /// <summary>
        /// Creates the spot's level entry if it is missing, and returns its stored selected slot,
        /// which may be null.
        /// </summary>
        public string GetSelectedSlot(string spotName) => GetOrCreateSerializedLevel(spotName).LastUsedSavegameName;

        public void SetSelectedSlot(ConstructionSpot spot, string slot) => SetSelectedSlot(GetSpotName(spot), slot);
        /// <summary>
        /// Both change events carry the spot name. The slot event also gets the old and the new
        /// slot, and nothing fires when the slot is unchanged.
        /// </summary>
        public void SetSelectedSlot(string spotName, string slot)
        {
            var oldSlot = GetSelectedSlot(spotName);
            if (GetSelectedSlot(spotName) == slot)
            {
                return;
            }
            
            GetOrCreateSerializedLevel(spotName).LastUsedSavegameName = slot;
            SpotConstructionChanged?.Invoke(spotName);
            SpotSlotChanged?.Invoke(spotName, oldSlot, slot);
            this.SetChanged();
        }
        
        public SerializedLevelConstructions GetOrCreateSerializedLevel(string spotName)
        {
            var serializedLevel = GetSerializedLevel(spotName);
            if (serializedLevel == null)
            {
                serializedLevel = new SerializedLevelConstructions
                {
                    LevelName = spotName,
                };
                
                serializedLevelConstructions.LevelConstructions.Add(serializedLevel);
            }
            return serializedLevel;
        }

        public SerializedLevelConstructions GetSerializedLevel(string spotName)
        {
            // Linear search by level name that returns the first match, or null.
            return serializedLevelConstructions.LevelConstructions.
                                                FirstOrDefault(x => x.LevelName == spotName);
        }
        
        
        /// <summary>
        /// Keys are built from both names. For example, spot "A" and slot "B" give the key "A.B",
        /// and a blank slot name falls back to the selected slot first.
        /// </summary>
        private SerializedLevelConstruction GetOrCreateSerializedLevelConstruction(string spotName, string constructionName)
        {
            var serializedLevel = GetOrCreateSerializedLevel(spotName);
            if (string.IsNullOrWhiteSpace(constructionName))
            {
                constructionName = serializedLevel.LastUsedSavegameName;
            }
            
            if (string.IsNullOrWhiteSpace(constructionName))
            {
                return null;
            }
            
            var saveName = GetSavegameName(spotName, constructionName);
            
            var serializedLevelConstruction = serializedLevel.LevelConstructions.
                                                              FirstOrDefault(x => x.ConstructionName == saveName);
            if (serializedLevelConstruction == null)
            {
                serializedLevelConstruction = new SerializedLevelConstruction
                {
                    ConstructionName = saveName,
                };
                serializedLevel.LevelConstructions.Add(serializedLevelConstruction);
            }
            return serializedLevelConstruction;
        }        


        public string GetSpotName(ConstructionSpot spot)
        {
            // A PointOfInterest without a name maps to the empty string, so such spots share the
            // level entry named "".
            return spot.GetComponent<PointOfInterest>().Name ?? "";
        }
        
        private string GetSavegameName(string spotName, string savegameName)
        {
            // The separator is a plain dot, so dots inside names are kept as they are.
            return spotName + "." + savegameName;
        }
    }
}
