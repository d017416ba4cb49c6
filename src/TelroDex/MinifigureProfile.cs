/*
 * Holds one SerializedMinifigure, replaces it with a new empty one on clear or initial creation,
 * and converts it to and from bytes with the profile serializer. Reading scene data, wardrobes or
 * drawers searches a list by key and appends a new entry when none matches. If entries are only
 * added this way, each key appears once per list. Only the selected wardrobe slot setter calls
 * SetChanged; neither the Get methods nor edits to the returned entries do.
 */
using System.Linq;
using ZALVETIA.Essentials;
using ZALVETIA.GameSDK.Profiles;
using ProtoBufModel;

namespace TelroDex
{
    /// <summary>
    /// Profile section of the minifigure: its pose per scene and its wardrobe slots. The Get
    /// methods create a missing entry and return false for it, so callers can always write into
    /// the entry they get.
    /// </summary>
    public class MinifigureProfile : AProfileDataHandler
    {
        public override string ProfileDataHandlerId => "Minifigure";

        public SerializedMinifigure SerializedMinifigure { get; private set; }

        public override void ClearData()
        {
            CreateInitialProfile();
        }

        public override void CreateInitialProfile()
        {
            SerializedMinifigure = new SerializedMinifigure();
        }

        public override byte[] Serialize()
        {
            // A failed status is only logged, and data is returned as the serializer left it.
            var status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, SerializedMinifigure, null, false, out var data);
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
                CSDebug.LogError($"Error serializing SerializedMinifigure!\n{status}");

            return data;
        }

        public override void Deserialize(byte[] data)
        {
            var status = ProtoBufModelsSerializer.Deserialize(Config_Lego.ProfileSerializer, data, out SerializedMinifigure serializedMinifigure, out _);
            if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
            {
                // Data that cannot be read is replaced by an empty minifigure; the previous one is
                // not kept.
                CSDebug.LogError($"Error deserializing SerializedMinifigure! (Creating default)\n{status}");
                CreateInitialProfile();
                return;
            }

            SerializedMinifigure = serializedMinifigure;
        }

        public bool GetSceneData(string sceneName, out SerializedMinifigureSceneData sceneData)
        {
            // Scene names compare with ordinal string equality, and the first matching entry is
            // returned.
            sceneData = SerializedMinifigure.sceneData.FirstOrDefault(x => x.sceneName == sceneName);
            if (sceneData != null) return true;

            sceneData = new SerializedMinifigureSceneData { sceneName = sceneName };
            SerializedMinifigure.sceneData.Add(sceneData);
            return false;
        }

        public bool GetMinifigureWardrobe(int saveSlotId, out SerializedWardrobe wardrobe)
        {
            wardrobe = SerializedMinifigure.serializedWardrobes.FirstOrDefault(x => x.saveSlotId == saveSlotId);
            if (wardrobe != null) return true;

            wardrobe = new SerializedWardrobe { saveSlotId = saveSlotId };
            SerializedMinifigure.serializedWardrobes.Add(wardrobe);
            return false;
        }

        public void SetSelectedMinifigureWardrobeSlot(int saveSlotId)
        {
            // Skipping an unchanged slot keeps the profile from being marked changed for nothing.
            if (SerializedMinifigure.selectedWardrobeSlotId == saveSlotId) return;
            SerializedMinifigure.selectedWardrobeSlotId = saveSlotId;
            SetChanged();
        }

        public bool GetMinifigureWardrobeDrawer(SerializedWardrobe wardrobe, string drawerId, out SerializedWardrobeDrawer drawer)
        {
            // The wardrobe must not be null. Drawers are kept per wardrobe, so the same drawerId
            // in two wardrobes gives two separate entries.
            drawer = wardrobe.drawers.FirstOrDefault(x => x.drawerId == drawerId);
            if (drawer != null) return true;

            drawer = new SerializedWardrobeDrawer { drawerId = drawerId };
            wardrobe.drawers.Add(drawer);
            return false;
        }
    }
}
