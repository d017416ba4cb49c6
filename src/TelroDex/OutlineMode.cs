namespace TelroDex
{
    /// <summary>
    /// OutlineMaterialPropertyUpdater reads these values. An unlisted value changes only the
    /// colour.
    /// </summary>
    public enum OutlineMode
    {
        OutlineAll = 0,
        OutlineVisible = 1,
        OutlineHidden = 2,
        OutlineAndSilhouette = 3,
        SilhouetteOnly = 4,
        // The name HierarchyOutliner uses: outlined whether visible or not.
        FarAway = OutlineAll
    }
}
