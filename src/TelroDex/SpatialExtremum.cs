namespace TelroDex
{
    /// <summary>
    /// Which extreme position on one axis a brick must take among the construction's bricks.
    /// </summary>
    public enum SpatialExtremum
    {
        DontCare,
        GlobalMinimum,
        GlobalMaximum,
    }
}
