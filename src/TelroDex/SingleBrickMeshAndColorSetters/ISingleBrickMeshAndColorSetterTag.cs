namespace TelroDex.SingleBrickMeshAndColorSetters
{
    /// <summary>
    /// Marks the components that set a single brick's mesh and colour, so they can be found as one
    /// kind.
    /// </summary>
    public interface ISingleBrickMeshAndColorSetterTag
    {
    }
}
