/*
 * Mirrors entry into an area into the current-region string binding. When a rigidbody enters the
 * intersection area, the binding is set to the region POI's Name. On enable, the binding is set if
 * something already intersects. If nothing intersects but the binding still holds this region's
 * name, the binding is cleared to null instead.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

//Execute before VesselStartUI, to prevent flicker on VesselStartUI endcard
[DefaultExecutionOrder(-1)]
public class SetRegionDataBindingOnAreaEnter : InitializationBehaviour
{
    [Injected]
    private PointOfInterest regionPOI;

    [SerializeField]
    private string regionPOIName;

    [Injected]
    private RootBinding<string> currentRegionIdBinding;

    [SerializeField]
    private string currentRegionIdBindingName;

    [Injected]
    private ARigidbodyIntersectionArea rigidbodyIntersectionArea;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(
            base.AwakeEx(),
            GetService(out rigidbodyIntersectionArea),
            GetService(out regionPOI, regionPOIName),
            GetService(out currentRegionIdBinding, currentRegionIdBindingName));
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();

        // Subscribes before the intersection check, so an entry that happens after enabling is
        // still caught.
        rigidbodyIntersectionArea.RbEntered += RigidbodyIntersectionArea_RbEntered;

        if (rigidbodyIntersectionArea.AnyEntityIntersecting)
        {
            RegionEntered();
        }
        else if (currentRegionIdBinding.Data == regionPOI.Name)
        {
            //in case we open the game inside the Construction Spot with Vessel already visible
            currentRegionIdBinding.SetImmediate(null);
        }
    }

    protected override void OnDisableEx()
    {
        base.OnDisableEx();

        rigidbodyIntersectionArea.RbEntered -= RigidbodyIntersectionArea_RbEntered;
    }

    /// <summary>
    /// The entering rigidbody isn't used. Any entry sets the region.
    /// </summary>
    private void RigidbodyIntersectionArea_RbEntered(Rigidbody obj)
    {
        RegionEntered();
    }

    private void RegionEntered()
    {
        currentRegionIdBinding.SetImmediate(regionPOI.Name);
    }
}
