namespace ZALVETIA.Essentials
{
    public enum ActivationType
    {
        /// <summary>
        /// Only this value depends on the prefab's own active state.
        /// </summary>
        OnlyIfPrefabIsActive,
        AlwaysActivate,
        AlwaysDeactivate,

        // Other names callers use: activated by the helper, or left inactive for the caller to activate after its setup.
        Activate = AlwaysActivate, Active = AlwaysActivate, Immediately = AlwaysActivate, ActivateBeforeSetup = AlwaysActivate,
        ActivateAfterSetup = AlwaysDeactivate
    }
}
