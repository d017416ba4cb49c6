/*
 * Turns the bound point of interest into the text updater found on it or its children, or null
 * when nothing is bound.
 */
using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestToCurrentPOIStateTextUpdaterBinding : BindingToBinding<PointOfInterest, IUITextUpdater>
{
    /// <summary>
    /// Also searches inactive children.
    /// </summary>
    protected override IUITextUpdater GetData()
    {
        // Without this check, the lookup below would be called on a missing object and throw.
        if (Source.Data == null)
            return null;
        return Source.Data.GetComponentInChildren<IUITextUpdater>(true);
    }
}
