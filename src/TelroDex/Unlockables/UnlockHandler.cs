/*
 * Plays unlocks for registered unlockables once their reward is held, one at a time. Unlockables
 * register under their RewardRequirement; a gathered reward, or registering while the reward is
 * held and not yet consumed, puts them in a queue. A loop started from LateUpdate drains the
 * queue, skips entries no longer registered or already consumed, awaits each Unlock response and
 * consumes the reward unless the unlock was aborted. Outside debug builds consumed unlockables
 * leave their list, while debug builds keep them registered.
 */
using ZALVETIA.Essentials;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace TelroDex.Unlockables
{
    public class UnlockHandler : SingletonInitializationBehaviour<UnlockHandler>
    {
        [Injected] private RewardProfile rewardProfile;
        /// <summary>
        /// Static, so it outlives any instance; null means no loop is running, and AwakeEx resets
        /// it so the next LateUpdate starts a loop for this instance.
        /// </summary>
        private static CancellationTokenSource cts = null;
        /// <summary>
        /// Unlockables keyed by reward requirement; keys stay after their lists become empty.
        /// </summary>
        private Dictionary<string, List<IUnlockable>> registeredListeners = new Dictionary<string, List<IUnlockable>>();
        private Queue<IUnlockable> unlockQueue = new Queue<IUnlockable>();
        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out rewardProfile));

            rewardProfile.RewardGathered += RewardProfile_Rewarded;
            cts = null;
        }
        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            if (cts != null)
            {
                cts.Cancel();
            }
            // rewardProfile is still null if destruction comes before AwakeEx received it.
            if (rewardProfile != null)
            {
                rewardProfile.RewardGathered -= RewardProfile_Rewarded;
            }
        }
        private void LateUpdate()
        {
            if (cts != null)
            {
                return;
            }
            cts = new CancellationTokenSource();
            Run(cts.Token);
        }
        private void RewardProfile_Rewarded(string reward, bool gathered)
        {
            // Only a gathered reward queues anything; every listener under it is queued, and
            // entries are checked again when Run dequeues them.
            if (!gathered)
            {
                return;
            }
            if (!registeredListeners.TryGetValue(reward, out var foundUnlockables))
            {
                return;
            }
            foundUnlockables.ForEach(x => unlockQueue.Enqueue(x));
        }

        public void Register(IUnlockable unlockable)
        {
            // Ignores blank requirements and repeat registrations; outside debug builds an already
            // consumed reward is ignored too, while debug builds register it without queueing.
            if (string.IsNullOrWhiteSpace(unlockable.RewardRequirement))
            {
                return;
            }
            var rewardAlreadyConsumed = rewardProfile.HasRewardConsumed(unlockable);
            if (!Config_Essentials.DebugBuild & rewardAlreadyConsumed)
            {
                return;
            }
            if (!registeredListeners.TryGetValue(unlockable.RewardRequirement, out var unlockables))
            {
                registeredListeners.Add(unlockable.RewardRequirement, unlockables = new List<IUnlockable>());
            }
            if (unlockables.Contains(unlockable))
            {
                return;
            }
            unlockables.Add(unlockable);
            if (!rewardAlreadyConsumed)
            {
                // A reward held before registration still triggers the unlock right away.
                if (rewardProfile.HasReward(unlockable.RewardRequirement))
                {
                    unlockQueue.Enqueue(unlockable);
                }
            }
        }
        public void UnRegister(IUnlockable unlockable)
        {
            if (string.IsNullOrWhiteSpace(unlockable.RewardRequirement))
            {
                return;
            }
            if (!registeredListeners.TryGetValue(unlockable.RewardRequirement, out var unlockables))
            {
                return;
            }
            // Entries already queued are dropped later, because Run checks list membership.
            unlockables.Remove(unlockable);
        }
        /// <summary>
        /// Task.Yield ends each pass so the outer loop does not spin, and cancellation stops it at
        /// the next pass check.
        /// </summary>
        private async void Run(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    while (unlockQueue.Count > 0)
                    {
                        var unlockable = unlockQueue.Dequeue();

                        if (unlockable == null || !registeredListeners.TryGetValue(unlockable.RewardRequirement, out var unlockables) || !unlockables.Contains(unlockable))
                        {
                            continue;
                        }

                        if (rewardProfile.HasRewardConsumed(unlockable))
                        {
                            if (!Config_Essentials.DebugBuild)
                            {
                                unlockables.Remove(unlockable);
                            }
                            continue;
                        }
                        var unlockResponse = new Response();
                        unlockable.Unlock(unlockResponse);
                        // Unlocks run strictly one after another; the next waits until this
                        // response completes.
                        await unlockResponse;

                        // An aborted unlock keeps its reward unconsumed and stays registered, but
                        // it is not queued again here.
                        if (unlockResponse.Result == CallResult.Aborted)
                        {
                            continue;
                        }
                        // If consuming fails, the unlockable stays in its list.
                        if (rewardProfile.ConsumeReward(unlockable))
                        {
                            if (!Config_Essentials.DebugBuild)
                            {
                                unlockables.Remove(unlockable);
                            }
                            unlockables = null;
                        }
                    }
                    await Task.Yield();
                }
            }
            catch (TaskCanceledException) { }
        }
    }
}
