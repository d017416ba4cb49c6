namespace ZALVETIA.Essentials
{
    public enum ActivationType
    {
        /// <summary>
        /// Only this value depends on the prefab's own active state.
        /// </summary>
        OnlyIfPrefabIsActive,
        AlwaysActivate,
        AlwaysDeactivate
    }
}
