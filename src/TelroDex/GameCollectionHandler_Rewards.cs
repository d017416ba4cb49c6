/*
 * Tracks a game collection whose progress is how many rewards from a configured list the player's
 * reward profile already holds, and grants a done reward when it completes. OnEnableEx evaluates
 * the collection once. It then listens to the profile's RewardGathered event, but only while the
 * collection is unfinished or in debug builds. Each relevant gathered reward re-runs
 * UpdateCollection. Completion grants the done reward and, outside debug builds, stops the
 * listening.
 */
using System.Collections.Generic;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex {
    namespace UnlockableContent {
        namespace Rewards {
            public class GameCollectionHandler_Rewards : ZALVETIA.GameCollections.AGameCollectionHandler {
                [SerializeField]
                private List<string> rewards;

                [SerializeField]
                private string doneReward;

                /// <summary>
                /// Optional reward id; when it is set and held, the collection counts as started
                /// even if none of the listed rewards are held.
                /// </summary>
                [SerializeField]
                private string optional_StartedReward;
                public string DoneReward => doneReward;

                [Injected]
                private RewardProfile rewardProfile;

                protected override System.Collections.IEnumerable AwakeEx() {
                    yield return WaitAll(
                        base.AwakeEx(),
                        GetService(out rewardProfile, logErrorWhenNotFound: true)
                    );
                }

                protected override void OnEnableEx() {
                    base.OnEnableEx();

                    // Evaluated first, so a collection that is already finished when enabled can
                    // grant its done reward without waiting for a new reward event.
                    UpdateCollection();
                    if(Config_Essentials.DebugBuild || !Collection.Completed) {
                        rewardProfile.RewardGathered += RewardProfile_Rewarded;
                    }
                }

                protected override void OnDisableEx() {
                    base.OnDisableEx();
                    rewardProfile.RewardGathered -= RewardProfile_Rewarded;
                }

                private void RewardProfile_Rewarded(string reward, bool gathered) {
                    // Rewards outside the list, other than the started reward, are ignored, so
                    // unrelated gathers don't trigger a re-evaluation.
                    if(rewards.Contains(reward) || optional_StartedReward == reward) {
                        UpdateCollection();
                    }
                }

                protected override void UpdateCollection() {
                    base.UpdateCollection();
                    // Requires Started as well, so a collection is only rewarded once some
                    // progress or the started reward exists.
                    if(Collection.Started && Collection.Completed) {
                        rewardProfile.Reward(doneReward);
                        // Release builds stop listening once complete, while debug builds keep the
                        // handler attached.
                        if(!Config_Essentials.DebugBuild) {
                            rewardProfile.RewardGathered -= RewardProfile_Rewarded;
                        }
                    }
                }

                protected override void GetValue(out int value, out bool started) {
                    value = 0;
                    
                    for(int i = 0; i < rewards.Count; i++) {
                        var c = rewards[i];
                        // Blank entries are logged with their index and skipped, so they never
                        // count toward the value.
                        if(string.IsNullOrWhiteSpace(c)) {
                            CSDebug.LogError($"Defined reward on index {i} is IsNullOrWhiteSpace ({gameObject.name})", this);
                            continue;
                        }
                        if(rewardProfile.HasReward(c)) {
                            ++value;
                        }
                    }

                    // Example: with rewards a, b and c and only b held, value is 1 and started is
                    // true. With none held, the collection is started only if the optional reward
                    // is set and held.
                    started = value > 0 || (!string.IsNullOrWhiteSpace(optional_StartedReward) && rewardProfile.HasReward(optional_StartedReward));
                }
            }
        }
    }
}
