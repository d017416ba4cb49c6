using System.Collections.Generic;
using ProtoBuf;

namespace ProtoBufModel
{
	/// <summary>
	/// The "Rewards" profile section: every reward earned, each with the consumers that used it.
	/// </summary>
	[ProtoContract, ProtoBufHeader("1")]
	public class SerializedRewards
	{
		[ProtoMember(1)]
		public List<SerializedReward> rewards = new List<SerializedReward>();
	}
}
