/*
 * Sets the configured Windows-layer state, "Thanks" by default, once the player holds a configured
 * reward. While enabled, it checks once on enable and again whenever that reward is gathered or a
 * state changes on the Diorama or Windows layers. The state manager for the layer is looked up
 * lazily and cached.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DEMOHandler : SingletonInitializationBehaviour<DEMOHandler>
{
    private IEnumerable<string> ObservedLayers { get { return new[] { "Diorama", "Windows" }; } }

    [Injected]
    private RewardProfile rewardProfile;
    [SerializeField]
    private string thanksForPlayingTriggerReward;
    [SerializeField]
    private LayerState thanksForPlayingLayerState = new LayerState("Windows", "Thanks");

    private StateManager _stateManager;

    protected override IEnumerable AwakeEx()
    {
        // Waits for base initialization and the reward profile service together, because
        // OnEnableEx subscribes through rewardProfile.
        yield return InitializationBehaviour.WaitAll(base.AwakeEx(), GetService(out rewardProfile));
    }
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        rewardProfile.RewardGathered += RewardProfile_RewardGathered;
        StateManager.AddListener(StateManagerLayerStateChanged, ObservedLayers, null);

        CheckLastRewardGathered();
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        rewardProfile.RewardGathered -= RewardProfile_RewardGathered;
        StateManager.RemoveListener(StateManagerLayerStateChanged);
    }

    private void StateManagerLayerStateChanged(StateManager stateManager, LayerStateTransition layerTransition) { CheckLastRewardGathered(); }
    private void RewardProfile_RewardGathered(string rewardId, bool gathered = true)
    {
        // Gathering other rewards is ignored, and the gathered flag is not consulted.
        if (rewardId == thanksForPlayingTriggerReward) CheckLastRewardGathered();
    }

    private void CheckLastRewardGathered()
    {
        // Once a manager is cached, the lookup is skipped. Otherwise GetManagerForLayer fills
        // _stateManager by ref, and nothing happens while it reports no manager for the layer.
        if (!_stateManager.IsNull() ||
            StateManager.GetManagerForLayer(thanksForPlayingLayerState.Layer, ref _stateManager))
        {
            if (rewardProfile.HasReward(thanksForPlayingTriggerReward))
            {
                _stateManager.Set(thanksForPlayingLayerState, false);
            }
        }
    }
}
