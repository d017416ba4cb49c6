/*
 * Protobuf-net contracts that store each minigame's state as an opaque byte array keyed by a
 * string id, all in one list.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.UnityDataTypes;
using UnityEngine;

namespace ProtoBufModel
{
	[ProtoContract, ProtoBufHeader("1")]
	public class SerializedMinigames
	{
		[ProtoMember(1)]
		public List<SerializedMinigame> minigamesDatas = new List<SerializedMinigame>();
	}

	[ProtoContract, ProtoBufHeader("1")]
	public class SerializedMinigame
	{
        [ProtoMember(1)]
		public string minigameId;	
        [ProtoMember(2)]	
		public byte[] minigameData;
	}
}
