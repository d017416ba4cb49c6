/*
 * Protobuf-net record of one placed brick, exposed through IBrick. The stored float position is
 * rounded to a grid cell, and a missing color marks a composite brick.
 */
using System;
using System.ComponentModel;
using ProtoBuf;
using UnityEngine;



[ProtoContract]
public class SerializedBrick : IEquatable<SerializedBrick>, IBrick
{
	
	/// <summary>
	/// -1 is also the DefaultValue for tag 4, so an unset color is not written and reads back as -1
	/// from the initializer.
	/// </summary>
	public const int undefinedLegoColorId = -1;
	
    [ProtoMember(1)]
    public string LegoBrickId { get; set; }

    [ProtoMember(2)]
    public ProtoBuf.UnityDataTypes.float3 Position;

    [ProtoMember(3), DefaultValue(0)]
    public int Rotation;

    
	[ProtoMember(4), DefaultValue(undefinedLegoColorId)]
	public int LegoColorId { get; set; } = undefinedLegoColorId;
    
	[ProtoMember(5)]
    public string NonPaletteBrickId;

    [ProtoMember(6), DefaultValue(false)]
    public bool BrickValid;      

    
	
    [ProtoIgnore]
    public bool IsAnchor
    {
        get { return false; }
    }

	[ProtoIgnore]
	public bool IsCompositeBrick
	{
		get { return LegoColorId == undefinedLegoColorId; }
	}

    [ProtoIgnore]
    public Vector3Int ConstructionSpotSpacePosition => new Vector3Int(Mathf.RoundToInt(Position.x),Mathf.RoundToInt(Position.y), Mathf.RoundToInt(Position.z));
	
	
    [ProtoIgnore]
    public int ConstructionSpotSpaceRotation => Rotation;


    /// <summary>
    /// Compares only id, position, rotation and color, and ignores NonPaletteBrickId and
    /// BrickValid.
    /// </summary>
    public bool Equals(SerializedBrick other)
    {
        return LegoBrickId == other.LegoBrickId &&
               Position == other.Position && 
               Rotation == other.Rotation && 
               LegoColorId == other.LegoColorId;
    }
}
