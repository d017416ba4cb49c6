namespace TelroDex
{
    /// <summary>
    /// Marks a component that changes the brick asset it sits on when the asset is baked.
    /// </summary>
    public interface IBrickAssetModifier
    {
    }
}
