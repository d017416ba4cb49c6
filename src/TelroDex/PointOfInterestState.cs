/*
 * Publishes the current state name of a point of interest, chosen from an ordered list of state
 * mappings by which rewards the profile holds. The state is recomputed on each service change and
 * whenever any reward is gathered. The chosen entry is exposed as CurrentStateConfig so other
 * components can read its visible index and interaction key. Reward thresholds may contain a
 * placeholder, which is swapped for a named point of interest's name and written back into the
 * entry. Debug builds also cross-check the mappings against the sibling sequence player's state
 * sequences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelroDex.Unlockables;
using TelroDex.UnlockableContent.Rewards;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex
{
    public class PointOfInterestState : RootBinding<string>
    {
        //---Private-Consts-and-Types------------------------//
        [Serializable]
        public class POIRewardStateMapping
        {
            //---Private-Fields---------------------//
            [SerializeField]
            private string _rewardThreshold;

            [SerializeField]
            private string _state;

            [SerializeField]
            private int _visible;

            [SerializeField]
            private string _interactionLokaKey;

            //---Base-Overrides-Methods-------------//

            //---Properties-------------------------//
            public string RewardThreshold => _rewardThreshold;

            public string State => _state;

            /// <summary>
            /// Numeric visible state; the skill trigger uses it in its save key.
            /// </summary>
            public int VisibleState => _visible;

            public string InteractionLokaKey => _interactionLokaKey;

            /// <summary>
            /// An entry counts as interactable when its interaction key is not blank.
            /// </summary>
            public bool Interactable => string.IsNullOrWhiteSpace(InteractionLokaKey) == false;

            //---Private-Methods--------------------//

            //---Events-Handling-Methods------------//

            //---Other-mehtods-(sorted-by-region)-// 
        }

        /// <summary>
        /// Placeholder inside a reward threshold, replaced by poiToReplaceWildcard's name in
        /// UpdateState.
        /// </summary>
        private const string POIRewardStateMappingWildcard = "[POI]";

        //---Private-Events---------------------------------//

        //---Inspector-Fields---------------------------//
        [SerializeField]
        private List<POIRewardStateMapping> rewardStateMapping;

        [Injected]
        private RewardProfile rewardProfile;

        [Injected]
        private PointOfInterest poiToReplaceWildcard;

        [SerializeField] private string poiToReplaceWildcardName;

        //---Private-Fields---------------------------------//

        //---Public-Events---------------------------------//

        //---Private-Properties-----------------------//

        //---Public-Properties------------------------//
        public POIRewardStateMapping CurrentStateConfig
        {
            get => _currentStateConfig;
            private set
            {
                // Reselecting the same entry does not republish the state string.
                if (_currentStateConfig == value)
                    return;

                _currentStateConfig = value;

                SetImmediate(_currentStateConfig.State);
            }
        }

        //---Unity-Methods----------------------------//

        //---Base-Overrides---------------------------//

        //---Public-Methods---------------------------//

        //---Private-Methods--------------------------//

        //---Events-Handling-Methods------------------//

        //---CheatGui-Methods-------------------------//

        //---InitializationBehaviour-Methods----------//
        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(
                                 base.AwakeEx(),
                                 GetService(out poiToReplaceWildcard, poiToReplaceWildcardName),
                                 GetService(out rewardProfile));

            if (Config_Essentials.DebugBuild)
                ValidatePointOfInterestStateSettings();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Subscribed while enabled and unsubscribed on disable, so a disabled state does not
            // react to rewards.
            rewardProfile.RewardGathered += RewardProfile_RewardGathered;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            rewardProfile.RewardGathered -= RewardProfile_RewardGathered;
        }

        private void RewardProfile_RewardGathered(string rewardId, bool gathered = true)
        {
            // The reward id and flag are ignored; any gathered reward triggers a full
            // re-evaluation.
            UpdateState();
        }

        private void ValidatePointOfInterestStateSettings()
        {
            // The sequence player keeps its mapping private, so it is read through reflection, and
            // the FieldInfo is cached statically after the first lookup.
            if (PointOfInterestStateSequencePlayerMappingField == null)
                PointOfInterestStateSequencePlayerMappingField = ReflectionExtensions.GetField(typeof(PointOfInterestStateSequencePlayer), "mapping", false).field;

            var stateSequencePlayer = GetComponent<PointOfInterestStateSequencePlayer>();
            // Without a sibling sequence player the list is empty and no warnings are produced.
            var stateSequenceMapping = stateSequencePlayer == null ? new List<PointOfInterestStateSequencePlayer.PoiStateSequenceMapping>() : (List<PointOfInterestStateSequencePlayer.PoiStateSequenceMapping>) PointOfInterestStateSequencePlayerMappingField.GetValue(stateSequencePlayer);

            for (var i = 0; i < rewardStateMapping.Count; i++)
            {
                var stateMapping = rewardStateMapping[i];
                var sequenceMapping = stateSequenceMapping.FirstOrDefault(x => x.State == stateMapping.State);
                // Only states that are not last and have a reward-granting sequence are checked,
                // because the next entry's threshold is what that reward should unlock.
                if (sequenceMapping != null
                    && string.IsNullOrWhiteSpace(sequenceMapping.SequenceReward) == false
                    && i < rewardStateMapping.Count - 1)
                {
                    var nextStateMapping = rewardStateMapping[i + 1];
                    // Warns only if the reward differs from the next threshold, no collection
                    // handler in the scene completes with that threshold, and no sequence
                    // unlockable in the scene requires that reward.
                    if (nextStateMapping.RewardThreshold != sequenceMapping.SequenceReward
                        && UnityEngine.Object.FindObjectsOfType<GameCollectionHandler_Rewards>().Any(x => x.DoneReward == nextStateMapping.RewardThreshold) == false
                        && UnityEngine.Object.FindObjectsOfType<PlaySequenceUnlockable>().Any(x => x.RewardRequirement == sequenceMapping.SequenceReward) == false)
                        CSDebug.LogWarning($"{gameObject.name}: PoiSequence {sequenceMapping.SequenceName.Quoted()} has Reward defined which is not defined as threshold of the next PoiState  {nextStateMapping.State.Quoted()}!", this);
                }
            }
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            UpdateState();
        }

        private void UpdateState()
        {
            var i = 0;
            // Entry i is kept while the threshold of entry i+1 is held, and the first entry's
            // threshold is never checked. E.g. entries A, B, C where B needs r1 and C needs r2:
            // holding r1 but not r2 stops at i 1 and selects B; holding both ends at i 2 and
            // selects C.
            for (; i < rewardStateMapping.Count - 1; i++)
            {
                var rewardPreCondition = rewardStateMapping[i + 1];
                var rewardThreshold = rewardPreCondition.RewardThreshold;

                if (rewardThreshold.Contains(POIRewardStateMappingWildcard))
                {
                    // The substituted threshold is written back into the entry through reflection,
                    // so later calls no longer see the placeholder.
                    rewardThreshold = rewardThreshold.Replace(POIRewardStateMappingWildcard, poiToReplaceWildcard.Name);
                    POIRewardStateMappingRewardThresholdField.SetValue(rewardPreCondition, rewardThreshold);
                }

                if (rewardProfile.HasReward(rewardThreshold) == false)
                    break;
            }

            // The loop leaves i at most Count - 1, so this happens only with an empty mapping
            // list.
            if (i >= rewardStateMapping.Count)
            {
                UnityEngine.Debug.LogError("[PointOfInterestState] Unable to find State", this);
                return;
            }

            CurrentStateConfig = rewardStateMapping[i];
        }

        //---Private-Methods-------------------------------//

        //---Update-methods---------------------------//

        //---Other-methods-(sorted-by-region)---------//

        #region Fields

        private static FieldInfo PointOfInterestStateSequencePlayerMappingField;

        /// <summary>
        /// Resolved when the type is first used; UpdateState writes through it because the
        /// threshold has no setter.
        /// </summary>
        private static FieldInfo POIRewardStateMappingRewardThresholdField = ReflectionExtensions.GetField(typeof(POIRewardStateMapping), "_rewardThreshold", false).field;

        #endregion

        private POIRewardStateMapping _currentStateConfig;
    }
}
