namespace ZALVETIA.MRBPhysics
{
    /// <summary>
    /// The order in which the solver visits a cluster's bricks.
    /// </summary>
    public enum GraphSortAlgorithm
    {
        NoBrickSort,
        ForcePerConnectionArea
    }
}
