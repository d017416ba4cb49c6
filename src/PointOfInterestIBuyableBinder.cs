/*
 * On each service change, copies the IBuyable bound on the first source's point of interest into
 * the second source's root binding. An unbound first source leaves the target untouched, and a
 * missing or unbound IBuyable binding clears it to null.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestIBuyableBinder : InitializationBehaviour<IBinding<PointOfInterest>, RootBinding<IBuyable>>
{
    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        
        if(!source1.IsBound)
            return;
        var poiIBuyableBinding = source1.Data.GetComponent<IBinding<IBuyable>>();
        if(poiIBuyableBinding == null || !poiIBuyableBinding.IsBound)
        {
            source2.SetImmediate(null);
            return;
        }

        source2.SetImmediate(poiIBuyableBinding.Data);
    }
}
