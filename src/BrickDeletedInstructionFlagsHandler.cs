/*
 * Fires the instruction machine's "BrickRemoved" event whenever a brick leaves the currently
 * selected construction spot. AwakeEx resolves the selected-spot binding by its configured name.
 * While the component is enabled, each change of that binding moves the ElementRemoved
 * subscription from the previous spot's brick registry to the new one. Enabling replays the
 * current spot as a change from null, and disabling replays it as a change to null, so a registry
 * is hooked only while the component is enabled.
 */
using System.Collections;
using TelroDex;
using ZALVETIA.Essentials;
using ZALVETIA.InstructionMachine;
using UnityEngine;

public class BrickDeletedInstructionFlagsHandler : InitializationBehaviour
{
    [Injected] private IBinding<ConstructionSpot> selectedConstructionSpotBinding;
    [SerializeField] private string selectedConstructionSpotBindingName;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll
        (
            base.AwakeEx(),
            GetService(out selectedConstructionSpotBinding, selectedConstructionSpotBindingName)
        );
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        selectedConstructionSpotBinding.DataChanged += SelectedConstructionSpotBinding_DataChanged;
        // Treats the spot that is already selected as a change from null, so its registry is
        // hooked at once rather than at the next selection change.
        SelectedConstructionSpotBinding_DataChanged(null, selectedConstructionSpotBinding.Data);
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        selectedConstructionSpotBinding.DataChanged -= SelectedConstructionSpotBinding_DataChanged;
        // Replays the current spot as a change to null, which unhooks its registry so removals are
        // no longer reported while disabled.
        SelectedConstructionSpotBinding_DataChanged(selectedConstructionSpotBinding.Data, null);
    }

    private void SelectedConstructionSpotBinding_DataChanged(ConstructionSpot before, ConstructionSpot after)
    {
        // Either side may be null, for example when no spot is selected or during the enable and
        // disable replays.
        if (before != null)
        {
            before.BrickRegistry.ElementRemoved -= BrickRegistry_ElementRemoved;
        }

        if (after != null)
        {
            after.BrickRegistry.ElementRemoved += BrickRegistry_ElementRemoved;
        }
    }

    private void BrickRegistry_ElementRemoved(Brick obj)
    {
        InstructionMachine.FireInstructionEvent("BrickRemoved");
    }
}
