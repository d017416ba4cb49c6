/*
 * Drives the demo's window states. When a configured reward has been gathered it sets the thanks
 * layer state, and when the demo-video binding goes from true to false it sets the start-over
 * confirmation. The state manager for the thanks layer is looked up lazily and cached. The reward
 * is rechecked on enable, on each gathered reward with the matching id, and on every state change
 * in the observed layers. Handlers are registered in OnEnableEx and removed in OnDisableEx.
 */
using TelroDex.Unlockables;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using ZALVETIA.GameSDK.PlayerInput;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SHOWFLOORDEMOHandler : SingletonInitializationBehaviour<SHOWFLOORDEMOHandler>
{
    [SerializeField] private LayerState startOverConfirmationLayerState = new LayerState("Windows", "StartOver");
    /// <summary>
    /// Builds a new list on each access.
    /// </summary>
    private IEnumerable<string> ObservedLayers => new List<string>() { "Diorama", "Windows" };

    [SerializeField] private LayerState thanksForPlayingLayerState = new LayerState("Windows", "Thanks");
    [SerializeField] private string thanksForPlayingTriggerReward;

    [Injected] private IBinding<bool> demoVideoPlayingBinding;
    [Injected] private RewardProfile rewardProfile;
    [SerializeField] private string demoVideoPlayingBindingName;


    private StateManager _stateManager;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(), GetService(out rewardProfile), GetService(out demoVideoPlayingBinding, demoVideoPlayingBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        demoVideoPlayingBinding.DataChanged += DemoVideoPlayingBinding_DataChanged;

        rewardProfile.RewardGathered += RewardProfile_RewardGathered;
        // Passing the Diorama and Windows layers makes transitions there re-run the reward check.
        StateManager.AddListener(StateManagerLayerStateChanged, ObservedLayers, null);
        // Checked on enable so that a reward gathered earlier still shows the thanks state.
        CheckLastRewardGathered();
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();
        demoVideoPlayingBinding.DataChanged -= DemoVideoPlayingBinding_DataChanged;

        rewardProfile.RewardGathered -= RewardProfile_RewardGathered;
        StateManager.RemoveListener(StateManagerLayerStateChanged);
    }

    private void StateManagerLayerStateChanged(StateManager stateManager, LayerStateTransition layerTransition)
    {
        CheckLastRewardGathered();
    }

    private void RewardProfile_RewardGathered(string rewardId, bool gathered = true)
    {
        if (rewardId != thanksForPlayingTriggerReward) return;

        CheckLastRewardGathered();
    }

    private void CheckLastRewardGathered()
    {
        // The first lookup that succeeds caches the manager; if none is found, the check is
        // skipped and retried on the next event.
        if (_stateManager == null && !StateManager.GetManagerForLayer(thanksForPlayingLayerState.Layer, ref _stateManager))
        {
            return;
        }

        if (rewardProfile.HasReward(thanksForPlayingTriggerReward))
        {
            _stateManager.Set(thanksForPlayingLayerState);
        }
    }

    private void DemoVideoPlayingBinding_DataChanged(bool before, bool after)
    {
        // The start-over state is set through the manager found for the thanks layer.
        if (_stateManager == null && !StateManager.GetManagerForLayer(thanksForPlayingLayerState.Layer, ref _stateManager))
        {
            return;
        }

        // Only the end of playback, true to false, triggers it; the start of playback does
        // nothing.
        if (before && !after)
        {
            _stateManager.Set(startOverConfirmationLayerState);
        }
    }
}
