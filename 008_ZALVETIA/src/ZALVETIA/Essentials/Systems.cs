namespace ZALVETIA.Essentials
{
    public interface ISingletonSystem
    {
        SystemState State { get; }
    }

    public enum SystemState
    {
        NotInitialized,
        Disabled,
        Initializing,
        Initialized,
        /// <summary>
        /// Pinned to 5, so the value 4 has no name.
        /// </summary>
        Deinitializing = 5
    }
}
