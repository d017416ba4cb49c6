/*
 * Protobuf-net contracts for saved game state: worlds with the last one used, per-scene minifigure
 * placement, wardrobe slots of drawer items, and rewards with what unlocked them. SerializedWorlds
 * and SerializedMinifigure are the outer containers, and their lists hold the other types. Each
 * member is read and written by its ProtoMember tag, so tags must stay fixed once data has been
 * saved.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.UnityDataTypes;
using UnityEngine;

namespace ProtoBufModel
{
	[ProtoContract,ProtoBufHeader("1")]
	public class SerializedWorlds
	{
		/// <summary>
		/// Tag 2 is declared before tag 1, but protobuf-net goes by tag number, so the declaration
		/// order does not matter.
		/// </summary>
		[ProtoBuf.ProtoMember(2)]
		public string lastWorld;
		[ProtoMember(1)]
		public List<SerializedWorld> serializedWorlds = new List<SerializedWorld>();
	}

	[ProtoContract,ProtoBufHeader("1")]
	public class SerializedWorld
	{
        [ProtoMember(1)]
		public string worldName;
        [ProtoMember(2)]
		public string sceneName;
        [ProtoMember(3)]
		public string selectedSkill;
		[ProtoMember(4)]
		public float remainingSkillUnits;
	}

	[ProtoContract, ProtoBufHeader("1")]
	public class SerializedMinifigureSceneData
	{
		[ProtoMember(1)]
		public string sceneName;
		/// <summary>
		/// The position has three components and the rotation four, both using the
		/// ProtoBuf.UnityDataTypes types.
		/// </summary>
		[ProtoMember(2)]
		public float3 minifigurePosition;
		[ProtoMember(3)]
		public float4 minifigureRotation;
	}


    [ProtoContract,ProtoBufHeader("1")]
	public class SerializedWardrobe
	{
        [ProtoMember(1)]
		public int saveSlotId;
        [ProtoMember(2)]
		public List<SerializedWardrobeDrawer> drawers = new List<SerializedWardrobeDrawer>();
	}

	[ProtoContract,ProtoBufHeader("1")]
	public class SerializedWardrobeDrawer
	{
		[ProtoMember(1)]
		public string drawerId;
		[ProtoMember(2)]
		public string wardrobeItemId;
	}

	[ProtoContract,ProtoBufHeader("1")]
	public class SerializedMinifigure
	{
        /// <summary>
        /// If nothing was stored for a list, it keeps its initializer and so comes back empty
        /// rather than null.
        /// </summary>
        [ProtoMember(1)]
		public List<SerializedMinifigureSceneData> sceneData = new List<SerializedMinifigureSceneData>();
        [ProtoMember(2)]
		public int selectedWardrobeSlotId;
        [ProtoMember(3)]
		public List<SerializedWardrobe> serializedWardrobes = new List<SerializedWardrobe>();
	}

	[ProtoContract,ProtoBufHeader("1")]
	public class SerializedReward
	{
        [ProtoMember(1)]
		public string id;
        [ProtoMember(2)]
		public List<string> unlockedBy = new List<string>();
	}
}
