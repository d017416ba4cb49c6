/*
 * Switches the sky state as the selected construction spot changes. It subscribes to the binding's
 * DataChanged while enabled. When the previous selection was a non-micro spot whose sky layer is
 * set, it sets "Sky" from the stack. When the new selection is a non-micro spot, it sets that
 * spot's sky layer. Micro spots leave the sky untouched.
 */
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.States;
using System.Collections;
using UnityEngine;

public class SelectedConstructionSpotSkyStateHandler : InitializationBehaviour
{
    [Injected]
    private IBinding<ConstructionSpot> selectedConstructionSpotBinding;

    [SerializeField]
    private string selectedConstructionSpotBindingName;

    [Injected]
    private StateManager stateManager;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName),
            GetService(out stateManager));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;
    }

    private void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
    {
        // A null before means nothing was selected, so there is no sky to leave.
        if (before != null && !before.IsMicroSpot)
        {
            // Only acts if the outgoing spot's layer is still set, so a sky changed elsewhere is
            // left as is.
            if (stateManager.IsSet(before.ConstructionSpotSkyLayer))
            {
                stateManager.SetFromStack("Sky");
            }
        }

        if (after != null && !after.IsMicroSpot)
        {
            stateManager.Set(after.ConstructionSpotSkyLayer, false);
        }
    }
}
