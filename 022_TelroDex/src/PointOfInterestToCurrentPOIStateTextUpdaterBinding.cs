using TelroDex;
using ZALVETIA.Essentials;

public class PointOfInterestToCurrentPOIStateTextUpdaterBinding : BindingToBinding<PointOfInterest, IUITextUpdater>
{
    /// <summary>
    /// Also searches inactive children.
    /// </summary>
    protected override IUITextUpdater GetData()
    {
        return Source.Data.GetComponentInChildren<IUITextUpdater>(true);
    }
}
