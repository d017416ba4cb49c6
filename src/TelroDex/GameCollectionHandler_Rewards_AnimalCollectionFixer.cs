/*
 * On startup, removes rewards the profile already holds when a linked reward collection is still
 * unfinished. AwakeEx waits for the reward profile and the GameCollectionHandler_Rewards service,
 * then runs the check once; nothing happens later in the component's life.
 */
using System.Collections.Generic;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex {
    namespace UnlockableContent {
        namespace Rewards {

            public class GameCollectionHandler_Rewards_AnimalCollectionFixer : InitializationBehaviour {

                /// <summary>
                /// Reward ids removed from the profile, if present, while the collection is
                /// incomplete; an empty list makes the check do nothing.
                /// </summary>
                [SerializeField]
                private List<string> rewardsToDeleteIfNotComplete = new List<string>();
                
                [Injected]
                private GameCollectionHandler_Rewards collectionHandler_Rewards;
                
                [Injected]
                private RewardProfile rewardProfile;
                
                protected override System.Collections.IEnumerable AwakeEx() {
                    yield return WaitAll(
                        base.AwakeEx(),
                        GetService(out rewardProfile),
                        GetService(out collectionHandler_Rewards)
                    );

                    // A completed collection is left untouched; only an unfinished one triggers
                    // removal.
                    if(!collectionHandler_Rewards.Collection.Completed) {
                        foreach(var s in rewardsToDeleteIfNotComplete) {
                            if(rewardProfile.HasReward(s)) {
                                // Each removal is logged as a warning naming the reward and the
                                // collection id.
                                CSDebug.LogWarning(
                                    $"Reward {s.Quoted()} already fired but collection " +
                                    $"{collectionHandler_Rewards.Collection.CollectionId} is not finished. Deleted!");
                                rewardProfile.DEBUGONLY_DeleteRewared(s);
                            }
                        }
                    }
                }
            }
        }
    }
}
