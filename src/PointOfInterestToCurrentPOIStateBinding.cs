/*
 * Maps a bound point of interest to the PointOfInterestState component on the same GameObject, or
 * to null when unbound.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestToCurrentPOIStateBinding : BindingToBinding<PointOfInterest, PointOfInterestState>
{
    protected override PointOfInterestState GetData()
    {
        if (!Source.IsBound)
            return null;

        return Source.Data.GetComponent<PointOfInterestState>();
    }
}
