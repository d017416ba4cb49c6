namespace TelroDex
{
    /// <summary>
    /// Visible value of a point-of-interest state mapping (its int _visible field).
    /// </summary>
    public enum VisibleOnType
    {
        Deactivated = 0,
        Activated = 1,
    }
}
