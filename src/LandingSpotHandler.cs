/*
 * Binding whose data is the list of registered landing spots. It raises a change only when
 * AddDistinct or Remove reports that the list actually changed.
 */
using TelroDex;
using ZALVETIA.Essentials;
using System.Collections.Generic;

public class LandingSpotHandler : Binding<IList<LandingSpot>>
{
    private List<LandingSpot> landingSpots = new List<LandingSpot>();

    protected override IList<LandingSpot> GetData()
    {
        // Returns the live list itself, so readers see later registrations.
        return landingSpots;
    }

    internal void RegisterTeleporter(LandingSpot landingSpot)
    {
        if (landingSpots.AddDistinct(landingSpot))
        {
            SetChanged();
        }
    }

    internal void UnRegisterTeleporter(LandingSpot landingSpot)
    {
        if (landingSpots.Remove(landingSpot))
        {
            SetChanged();
        }
    }
}
