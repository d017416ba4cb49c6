/*
 * Grants a numbered series of rewards, one for each unit of a bound game collection's current
 * value, whenever services change while the binding is bound.
 */
using ZALVETIA.GameCollections;
using UnityEngine;
using ZALVETIA.Essentials;

namespace TelroDex {
    namespace Unlockables {
        public class ThrowWildcardedRewardsFromCollectionAmount : InitializationBehaviour {
            /// <summary>
            /// Format string whose {0} is replaced by the reward number.
            /// </summary>
            [SerializeField]
            private string wildcardedReward = "<reward>{0}";

            [SerializeField]
            private int widcardStartIndex = 1;

            [Injected]
            private RewardProfile rewardProfile;

            [Injected]
            private IBinding<GameCollection> gameCollectionBinding;
            
            [SerializeField]
            private string gameCollectionBindingName;

            protected override System.Collections.IEnumerable AwakeEx() {
                yield return WaitAll(
                    base.AwakeEx(),
                    GetService(out rewardProfile),
                    GetService(out gameCollectionBinding, gameCollectionBindingName)
                );
            }

            protected override void OnServiceChanged() {
                base.OnServiceChanged();
                if(!gameCollectionBinding.IsBound) {
                    return;
                }
                
                int amount = gameCollectionBinding.Data.GetValue();

                // Example: the default format with start index 1 and value 3 grants <reward>1,
                // <reward>2 and <reward>3, while a value of zero or less grants none. The loop
                // runs again on every service change while bound.
                for(int i = 0; i < amount; ++i) {
                    rewardProfile.Reward(string.Format(wildcardedReward, i + widcardStartIndex));
                }
            }
        }
    }
}
