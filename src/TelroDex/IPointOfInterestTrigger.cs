namespace TelroDex
{
    /// <summary>
    /// Area of a point of interest that reports the player staying in and leaving it.
    /// </summary>
    public interface IPointOfInterestTrigger
    {
        event System.Action TriggerStay;
        event System.Action TriggerExit;
    }
}
