/*
 * List creator for LandingSpot entries, adding nothing to its base.
 */
using ZALVETIA.Essentials;

public class LandingSpotUICreator : AListBindingListCreator<LandingSpot>
{
}
