/*
 * Stores named bool, string, int and float values in four separate dictionaries, which
 * protobuf-net serializes as fields 1 to 4. Each Set method writes its dictionary and then raises
 * ValueChanged with the key. The Has and Get methods only read. Keys are separate per type, so the
 * same key can hold a bool and an int at once.
 */
using ProtoBuf;
using System.Collections.Generic;
using System;

namespace DataProfile.ProtoBufModel
{
[ProtoContract]
[ProtoBufHeaderAttribute("1.0")]
public class SerializedPrimitives
{
    /// <summary>
    /// Raised after every Set call, even when the stored value is unchanged. Handlers get only the
    /// key, not the type or the value.
    /// </summary>
    public event Action<string> ValueChanged;

    public bool HasBool(string key)
    {
        return bools.ContainsKey(key);
    }

    public bool GetBool(string key, out bool value)
    {
        // Returns false, with value left as false, when the key is missing.
        return bools.TryGetValue(key, out value);
    }

    public void SetBool(string key, bool value)
    {
        bools[key] = value;
        ValueChanged?.Invoke(key);
    }

    public bool HasString(string key)
    {
        return strings.ContainsKey(key);
    }

    public bool GetString(string key, out string value)
    {
        return strings.TryGetValue(key, out value);
    }

    public void SetString(string key, string value)
    {

        strings[key] = value;
        ValueChanged?.Invoke(key);
    }

    public bool HasInt(string key)
    {
        return ints.ContainsKey(key);
    }

    public bool GetInt(string key, out int value)
    {
        return ints.TryGetValue(key, out value);
    }

    public void SetInt(string key, int value)
    {

        ints[key] = value;
        ValueChanged?.Invoke(key);
    }

    public bool HasFloat(string key)
    {
        return floats.ContainsKey(key);
    }


    public bool GetFloat(string key, out float value)
    {
        return floats.TryGetValue(key, out value);
    }


    public void SetFloat(string key, float value)
    {

        floats[key] = value;
        ValueChanged?.Invoke(key);
    }

    [ProtoMember(1)]
    public Dictionary<string, bool> bools = new Dictionary<string, bool>();

    [ProtoMember(2)]
    public Dictionary<string, string> strings = new Dictionary<string, string>();

    [ProtoMember(3)]
    public Dictionary<string, int> ints = new Dictionary<string, int>();

    [ProtoMember(4)]
    public Dictionary<string, float> floats = new Dictionary<string, float>();
}
}
