/*
 * Pairs a construction name with its serialized bytes, a timestamp that defaults to -1, and a
 * sandbox flag.
 */
using System.ComponentModel;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class SerializedLevelConstruction
{
    [ProtoMember(1)]
    public string ConstructionName { get; set; } = "";

    [ProtoMember(2)]
    public byte[] ConstructionData { get; set; } = null;

    [ProtoMember(3), DefaultValue(-1)]
    public long TimeStamp { get; set; } = -1;

    [ProtoMember(4), DefaultValue(false)]
    public bool Sandbox { get; set; } = false;

    /// <summary>
    /// Needs a non-empty name and at least one byte; the timestamp and the flag are not checked.
    /// </summary>
    public bool Valid => !string.IsNullOrEmpty(ConstructionName) && ConstructionData != null && ConstructionData.Length > 0;
}
