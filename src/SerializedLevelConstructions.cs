/*
 * Groups saved constructions per level with the last used savegame name, and wraps all levels in
 * one root list.
 */
using System.Collections.Generic;
using ProtoBuf;
using UnityEngine;

[ProtoContract]
public class SerializedLevelConstructions
{
    [ProtoMember(1)]
    public string LevelName { get; set; } = "";

    [ProtoMember(2)]
    public List<SerializedLevelConstruction> LevelConstructions { get; set; } = new List<SerializedLevelConstruction>();

    [ProtoMember(3)]
    public string LastUsedSavegameName { get; set; } = "";
}

[ProtoContract,ProtoBufHeader("1.0")]
public class SerializedLevelsConstructions
{
    /// <summary>
    /// Each element covers one level, and nothing here stops two entries from having the same
    /// LevelName.
    /// </summary>
    [ProtoMember(1)]
    public List<SerializedLevelConstructions> LevelConstructions { get; set; } = new List<SerializedLevelConstructions>();
}
