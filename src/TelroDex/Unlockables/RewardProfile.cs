/*
 * Stores which rewards the player has earned and which unlockables have consumed each one, as a
 * profile data section saved and loaded through a protobuf serializer. The list in
 * serializedRewards is what gets saved, and rewardsCache indexes the same reward objects by id for
 * lookups, so every add or remove touches both. Reward grants a reward and raises RewardGathered.
 * ConsumeReward records a consumer id against an earned reward, at most once per id. Changes are
 * followed by SetChanged, and a cheat GUI panel lists rewards and lets entries be deleted.
 */
using ProtoBufModel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.GameSDK.Profiles;
using TelroDex;
using TelroDex.UI;
using Cursor = ZALVETIA.Essentials.CheatGui.Cursor;

namespace TelroDex.Unlockables
{
	public class RewardProfile : AProfileDataHandler
	{
		/// <summary>
		/// Set on each enable, so the most recently enabled profile is the one that static callers
		/// such as wardrobe items read.
		/// </summary>
		public static RewardProfile instance;
		public override string ProfileDataHandlerId => "Rewards";

		public delegate void RewardGatheredDelegate(string rewardId, bool gathered = true);
		public event RewardGatheredDelegate RewardGathered;

		/// <summary>
		/// Keyed by reward id and holding the same objects as serializedRewards.rewards. It is
		/// rebuilt from that list on Deserialize and cleared in ClearData.
		/// </summary>
		Dictionary<string, SerializedReward> rewardsCache = new Dictionary<string, SerializedReward>();

		private SerializedRewards serializedRewards;

		protected override void OnEnableEx()
		{
			base.OnEnableEx();
			instance = this;
		}
		public override void ClearData()
		{
			CreateInitialProfile();
			rewardsCache.Clear();
		}

		public override void CreateInitialProfile()
		{
			serializedRewards = new SerializedRewards();
		}

		public override byte[] Serialize()
		{
			var status =
				ProtoBufModelsSerializer.Serialize(Config_Lego.ProfileSerializer, serializedRewards, null, false, out var data);
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
				Debug.LogError($"[RewardProfile] Error serializing serializedRewards!\n{status}");
			return data;
		}

		public override void Deserialize(byte[] data)
		{
			var status =
				ProtoBufModelsSerializer.Deserialize<SerializedRewards>(Config_Lego.ProfileSerializer, data,
					out serializedRewards, out _);
			if (status != ProtoBufModelsSerializer.DeSerializationStatus.Success)
			{
				Debug.LogError($"[RewardProfile] Error deserializing serializedRewards! (Creating default)\n{status}");
				CreateInitialProfile();
			}
			// Rebuilds the lookup from the loaded list. ToDictionary throws if the saved list
			// holds two rewards with the same id.
			rewardsCache = serializedRewards.rewards.ToDictionary(x => x.id);
		}

		/// <summary>
		/// Empty or whitespace ids count as owned, so content with no requirement always reads as
		/// unlocked.
		/// </summary>
		public bool HasReward(string reward) // True if requests the null reward    
			=> string.IsNullOrWhiteSpace(reward) || rewardsCache.ContainsKey(reward);

		private bool HasReward(string reward, out SerializedReward serializedReward)
			=> rewardsCache.TryGetValue(reward, out serializedReward);

		/// <summary>
		/// True when there is no requirement, or when the required reward is owned and this
		/// consumer's id is in its unlockedBy list. A reward that was never consumed has a null
		/// list, which the ?. comparison turns into false.
		/// </summary>
		public bool HasRewardConsumed(IUnlockable consumer)
			=> string.IsNullOrWhiteSpace(consumer.RewardRequirement) ||
			   HasReward(consumer.RewardRequirement, out SerializedReward sReward) &&
			   sReward.unlockedBy?.Contains(consumer.Id) == true;

		[CheatGuiInvokable]
		public void Reward(string reward)
		{
			if (string.IsNullOrWhiteSpace(reward))
				return;

			// Ids starting with @ only raise RewardGathered and are never stored, so they can fire
			// repeatedly and HasReward reports false for them.
			if (reward.StartsWith("@"))
			{
				RewardGathered?.Invoke(reward, true);
				return;
			}

			// Granting a reward that is already owned does nothing: no event, no duplicate entry
			// and no SetChanged.
			if (HasReward(reward))
				return;

			CSDebug.Log($"Rewarded {reward.Quoted()}");

			// The new reward starts with no consumers; unlockedBy stays null until ConsumeReward
			// first needs it.
			SerializedReward sReward = new SerializedReward {id = reward};
			serializedRewards.rewards.Add(sReward);
			rewardsCache.Add(reward, sReward);
			RewardGathered?.Invoke(reward, true);

			SetChanged();
		}

		/// <summary>
		/// Returns true only when this call newly records the consumer. A missing requirement, a
		/// locked reward or a repeat consume all return false, the last two with an error log. For
		/// example, two components sharing one Id can consume a reward only once between them.
		/// </summary>
		public bool ConsumeReward(IUnlockable consumer)
		{
			// Unlockable has no reward requirements. (Available from the start)
			if (string.IsNullOrWhiteSpace(consumer.RewardRequirement))
				return false;

			// Requested Reward is not Unlocked, returning false.
			if (!HasReward(consumer.RewardRequirement, out SerializedReward sReward))
			{
				Debug.LogError("[RewardProfile] Tried to consume locked reward!");
				return false;
			}

			// First consume, initialize collection.
			if (sReward.unlockedBy == null) sReward.unlockedBy = new List<string>();

			// Was already consumed, returning false.
			if (sReward.unlockedBy.Contains(consumer.Id))
			{
				Debug.LogError("[RewardProfile] Tried to consume reward twice!");
				return false;
			}

			// Consuming reward, returning true.
			sReward.unlockedBy.Add(consumer.Id);
			SetChanged();
			return true;
		}

		#region CheatGui
		[CheatGuiCustomContent]
		private Cursor DrawRewards(Cursor cursor, bool isRenderPass)
		{
			// Lists rewards in reverse list order, each as a button with its consumer ids indented
			// beneath it.
			foreach (var reward in serializedRewards.rewards.ReverseIterate())
			{
				var rect = cursor.Allocate(CheatGui.lineHeight);
				if (CheatGui.Button(ref rect, ref cursor, isRenderPass, reward.id))
				{
					// Deleting changes the list being iterated, so the loop stops right after.
					DEBUGONLY_DeleteRewared(reward.id);
					break;
				}
				// A reward that has never been consumed has a null unlockedBy until the first
				// consume, so it is treated as empty.
				foreach (string unlockedBy in reward.unlockedBy ?? Enumerable.Empty<string>())
				{
					try
					{
						cursor.Indent(20);
						rect = cursor.Allocate(CheatGui.lineHeight);
						if (CheatGui.Button(ref rect, ref cursor, isRenderPass, unlockedBy))
						{
							// Removing a consumer alters the collection being enumerated, so the
							// method returns at once; the finally block still undoes the indent.
							reward.unlockedBy.Remove(unlockedBy);
							SetChanged();
							return cursor;
						}
					}
					finally
					{
						cursor.Indent(-20);
					}
				}

				cursor.PropertySpace();
			}

			return cursor;
		}

		/// <summary>
		/// Removes an earned reward from both the list and the lookup and, by default, raises
		/// RewardGathered with gathered set to false. Unknown ids do nothing.
		/// </summary>
		public void DEBUGONLY_DeleteRewared(string reward, bool fireCallback = true)
		{
			if (!rewardsCache.TryGetValue(reward, out SerializedReward serializedReward))
				return;
			serializedRewards.rewards.Remove(serializedReward);
			rewardsCache.Remove(reward);
			if(fireCallback)
			RewardGathered?.Invoke(reward, false);
			SetChanged();
		}
		#endregion
	}
}
