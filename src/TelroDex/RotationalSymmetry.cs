namespace TelroDex
{
    /// <summary>
    /// How many turns about the up axis map a brick onto itself; 360 divided by the value is the
    /// smallest such angle.
    /// </summary>
    public enum RotationalSymmetry
    {
        None = 1,
        TwoFold = 2,
        FourFold = 4,
    }
}
