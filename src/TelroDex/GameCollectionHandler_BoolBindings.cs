/*
 * Tracks a game collection whose progress is the number of configured bool bindings that currently
 * hold true, and grants a done reward once the collection reports completion. AwakeEx resolves the
 * reward profile, then filters the serialized components down to those that implement
 * IBinding<bool>. While enabled, every change of one of those bindings re-runs UpdateCollection.
 * That method calls the base update and then checks completion, while GetValue supplies the count.
 */
using System.Collections.Generic;
using System.Linq;
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex {
    namespace UnlockableContent {
        namespace Rewards {
            public class GameCollectionHandler_BoolBindings : ZALVETIA.GameCollections.AGameCollectionHandler {
                /// <summary>
                /// Serialized as plain components; only the ones that implement
                /// IBinding&lt;bool&gt; are used.
                /// </summary>
                [SerializeField]
                private List<Component> boolBindings;

                
                [SerializeField]
                private string doneReward;

                public string DoneReward => doneReward;

                [Injected]
                private RewardProfile rewardProfile;

                /// <summary>
                /// Filtered view of boolBindings, built in AwakeEx and empty until then.
                /// </summary>
                private List<IBinding<bool>> _boolBindings = new List<IBinding<bool>>();

                protected override System.Collections.IEnumerable AwakeEx() {
                    yield return WaitAll(
                        base.AwakeEx(),
                        GetService(out rewardProfile, logErrorWhenNotFound: true)
                    );

                    _boolBindings = boolBindings.Select(x => x as IBinding<bool>)
                                                .Where(x => !x.IsNull())
                                                .ToList();
                    
                    // In debug builds, a count mismatch means the filter dropped some listed
                    // components, for example 4 listed and 3 kept.
                    if(Debug.isDebugBuild && boolBindings.Count != _boolBindings.Count) {
                        CSDebug.LogError("Any provided component(s) are not of type IBinding<boo>!", this);
                    }
                }

                protected override void OnEnableEx() {
                    base.OnEnableEx();
                    // Once the collection is complete, release builds stop listening to the
                    // bindings, while debug builds keep listening.
                    if(Config_Essentials.DebugBuild || !Collection.Completed) {
                        _boolBindings.ForEach(x => x.Changed += BindingChanged);
                    }
                }

                protected override void OnDisableEx() {
                    base.OnDisableEx();
                    // Unsubscribes from every binding that IsNull does not flag, even if
                    // OnEnableEx skipped subscribing.
                    _boolBindings
                        .Where(x => !x.IsNull())
                        .ForEach(x => x.Changed -= BindingChanged);
                }

                protected override void OnServiceChanged() {
                    base.OnServiceChanged();
                    UpdateCollection();
                }

                private void BindingChanged(IDependencyObject obj) {
                    UpdateCollection();
                }

                protected override void UpdateCollection() {
                    base.UpdateCollection();
                    // Checked after the base update; the done reward is granted on every update
                    // that finds the collection completed.
                    if(Collection.Completed) {
                        rewardProfile.Reward(doneReward);
                    }
                }

                protected override void GetValue(out int value, out bool started) {
                    // Example: three bindings holding true, false and true give value 2 and
                    // started true; all false gives 0 and not started.
                    value = _boolBindings.Count(x => x.Data);
                    started = value > 0;
                }
            }
        }
    }
}
