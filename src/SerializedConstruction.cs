/*
 * Protobuf-net contracts for a construction's name, finished flag, brick list and byte-array
 * metadata by string key, plus the chosen sandbox brick sets.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;


[ProtoContract]
public class SerializedSandboxMode
{
    [ProtoMember(1)]
    public string SelectedSandboxModeColorBrickSet { get; set; } = "";

    [ProtoMember(2)]
    public string SelectedSandboxModeWorldBrickSet { get; set; } = "";
}

[ProtoContract]
public class SerializedConstruction
{
    [ProtoMember(1)]
    public string Name { get; set; } = "";

    [ProtoMember(2)]
    public bool Finished { get; set; } = false;

    [ProtoMember(3)]
    public List<SerializedBrick> Bricks { get; set; } = new List<SerializedBrick>();

    /// <summary>
    /// protobuf-net writes the dictionary as repeated key/value pairs, and the values stay opaque
    /// bytes here.
    /// </summary>
    [ProtoMember(4)]
    public Dictionary<string, byte[]> MetaData { get; set; } = new Dictionary<string, byte[]>();
}
