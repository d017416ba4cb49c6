/*
 * Grants a completion reward when a level finishes while this object's construction spot is the
 * selected one. Services are resolved in AwakeEx. The level-finished handler is attached in
 * OnEnableEx and detached in OnDisableEx, so the reward can only fire while the component is
 * enabled.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex {
    public class ConstructionSpotFinishedRewarder : InitializationBehaviour {
        [Injected]
        private PointOfInterest pointOfInterest;

        [Injected]
        private ConstructionSpot constructionSpot;

        [Injected]
        private RewardProfile rewardProfile;

        [Injected]
        private IBinding<ConstructionSpot> selectedConstructionSpotBinding;

        [Injected]
        private LevelFinishHandler levelFinishHandler;

        /// <summary>
        /// Name passed to GetService to choose which IBinding&lt;ConstructionSpot&gt; is read as
        /// the current selection.
        /// </summary>
        [SerializeField]
        private string selectedConstructionSpotBindingName;

        protected override System.Collections.IEnumerable AwakeEx() {
            yield return WaitAll(
                base.AwakeEx(),
                GetService(out pointOfInterest),
                GetService(out rewardProfile),
                GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
                GetService(out levelFinishHandler),
                GetService(out constructionSpot)
            );
        }

        protected override void OnEnableEx() {
            base.OnEnableEx();
            levelFinishHandler.LevelFinished += LevelFinishHandler_LevelFinished;
        }

        protected override void OnDisableEx() {
            base.OnDisableEx();
            levelFinishHandler.LevelFinished -= LevelFinishHandler_LevelFinished;
        }

        private void LevelFinishHandler_LevelFinished() {
            // Returns without a reward unless the bound selection is this exact spot.
            if(selectedConstructionSpotBinding.Data != constructionSpot) {
                return;
            }

            // The reward id is the point of interest's name followed by "_Done", so a point named
            // Harbor yields Harbor_Done.
            rewardProfile.Reward(pointOfInterest.Name + "_Done");
        }
    }
}
