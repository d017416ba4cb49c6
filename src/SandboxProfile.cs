/*
 * Stores the sandbox mode settings, including the selected brick set names, as one profile section
 * under the id "SandboxProfile". Clearing and initial creation both replace the data with a fresh
 * default object. Deserialization falls back to that default on any non-OK status. Serialization
 * logs failures but still returns whatever bytes the serializer produced.
 */
using TelroDex;
using ZALVETIA.GameSDK.Profiles;
using ZALVETIA.Essentials;

public class SandboxProfile : AProfileDataHandler
{
    public SerializedSandboxMode SerializedSandboxMode
    {
        get;
        private set;
    }

    public override string ProfileDataHandlerId
    {
        get { return "SandboxProfile"; }
    }

    public override void ClearData()
    {
        CreateInitialProfile();
    }

    public override void CreateInitialProfile()
    {
        SerializedSandboxMode = new SerializedSandboxMode();
    }

    /// <summary>
    /// Any status other than AllOk discards the decoded value and resets to defaults, so a corrupt
    /// blob never leaves SerializedSandboxMode unset.
    /// </summary>
    public override void Deserialize(byte[] data)
    {
        var status = ProtoBufModelsSerializer.Deserialize(Config_Lego.ProfileSerializer, data, out SerializedSandboxMode value, out _);
        if (status != ProtoBufModelsSerializer.DeSerializationStatus.AllOk)
        {
            CSDebug.LogError($"Error deserializing {nameof(SerializedSandboxMode)}! (Creating default)\n{status}");
            CreateInitialProfile();
            return;
        }

        SerializedSandboxMode = value;
    }

    public override byte[] Serialize()
    {
        // On failure the error is logged and data is returned as produced, possibly null.
        var status = ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, SerializedSandboxMode, null, false, out byte[] data);
        if (status != ProtoBufModelsSerializer.DeSerializationStatus.AllOk)
        {
            CSDebug.LogError($"Error serializing {nameof(SerializedSandboxMode)}!\n{status}");
        }

        return data;
    }
}

/// <summary>
/// Converts a bound scene reference into its scene name, yielding an empty string while the source
/// is unbound.
/// </summary>
public class SceneReferenceToSceneNameBinding : BindingToBinding<SceneReference, string>
{
    protected override string GetData()
    {
        if (!Source.IsBound)
        {
            return "";
        }

        return Source.Data.SceneName;
    }
}
