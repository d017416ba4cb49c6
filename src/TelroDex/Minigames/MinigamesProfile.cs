/*
 * Profile data handler, under the id "Minigames", that stores one byte array per minigame id. The
 * protobuf model SerializedMinigames is what gets read and written, while a dictionary built from
 * its list serves lookups and updates in between. Deserialize and CreateInitialProfile rebuild
 * both, and Serialize copies the dictionary back into the list first. One of the first two must
 * run before the get and set methods, because the dictionary is null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using ProtoBufModel;
using UnityEngine;

namespace TelroDex.Minigames
{
    public class MinigamesProfile : AProfileDataHandler
    {
        /// <summary>
        /// Holds the model last loaded or created; its list is out of date until Serialize
        /// refreshes it.
        /// </summary>
        private SerializedMinigames _serializedMinigames;
        private Dictionary<string, byte[]> minigamesDatas;

        public override string ProfileDataHandlerId
        {
            get { return "Minigames"; }
        }

        public override void ClearData()
        {
            CreateInitialProfile();
        }

        public override void CreateInitialProfile()
        {
            SetSerializedMinigames(new SerializedMinigames());
        }

        private void SetSerializedMinigames(SerializedMinigames value)
        {
            this._serializedMinigames = value;
            // ToDictionary throws if two entries share a minigameId.
            this.minigamesDatas = this._serializedMinigames?.minigamesDatas.ToDictionary(x => x.minigameId, y => y.minigameData);
        }

        public override void Deserialize(byte[] data)
        {
            // Deserialize
            ProtoBufModelsSerializer.DeSerializationStatus status = ProtoBufModelsSerializer.Deserialize<SerializedMinigames>(Config_Lego.ProfileSerializer, data, out var profileData, out _);
            // Any status other than Success logs the status and falls back to an empty profile, so
            // the dictionary is still rebuilt.
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                // Deserialization-Error
                Debug.LogError($"[MinigameProfile] Error deserializing SerializedMinigames! (Creating default)\n{status}");
                SetSerializedMinigames(new SerializedMinigames());
                return;
            }
            SetSerializedMinigames(profileData);
        }

        public override byte[] Serialize()
        {
            // Rebuilds the list from the dictionary, so changes made through
            // SetPersistentMinigameData are included.
            _serializedMinigames.minigamesDatas = this.minigamesDatas.Select(x => new SerializedMinigame { minigameId = x.Key, minigameData = x.Value }).ToList();
            // Serialize data
            ProtoBufModelsSerializer.DeSerializationStatus status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, _serializedMinigames, null, false, out byte[] result);
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                // Serialization-Error
                Debug.LogError($"[MinigameProfile] Error serializing SerializedMinigames!\n{status}");
            }

            // Returned even when serialization reports an error.
            return result;
        } 

        /// <summary>
        /// Returns null both for a null or whitespace id and for an id with no entry.
        /// </summary>
        public byte[] GetPersistentMinigameData(String minigameId)
        {
            if (String.IsNullOrWhiteSpace(minigameId))
            {
                CSDebug.LogError("Empty minigameId not allowed!", this);
                return null;
            }

            if (!this.minigamesDatas.TryGetValue(minigameId, out var data))
                return null;

            return data;
        }

        public void SetPersistentMinigameData(String minigameId, byte[] data)
        {
            // Null or whitespace ids are logged and ignored, so nothing is stored under them.
            if (String.IsNullOrWhiteSpace(minigameId))
            {
                CSDebug.LogError("Empty minigameId not allowed!", this);
                return;
            }

            this.minigamesDatas.AddOrUpdate(minigameId, data);
        }
    }
}
