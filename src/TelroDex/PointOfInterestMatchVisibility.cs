/*
 * ServiceBindingMatchVisibility applied to PointOfInterest, adding nothing of its own.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class PointOfInterestMatchVisibility : ServiceBindingMatchVisibility<PointOfInterest>
    {
    }
}
