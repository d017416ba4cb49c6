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
        Deinitializing = 5,
        /// <summary>
        /// Connected to its online service, as opposed to only Initialized.
        /// </summary>
        Online = 6,

        // Other names systems use for the same states.
        notInitialized = NotInitialized, Uninitialized = NotInitialized, Offline = NotInitialized,
        Unavailable = Disabled, failed = Disabled,
        preparing = Initializing, InitializationPending = Initializing,
        running = Initialized, idle = Initialized, Ready = Initialized, Available = Initialized, Active = Initialized,
        deinitializing = Deinitializing, ShuttingDown = Deinitializing, Destroying = Deinitializing
    }
}
