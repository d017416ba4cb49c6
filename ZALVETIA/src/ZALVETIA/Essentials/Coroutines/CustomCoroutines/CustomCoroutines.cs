/*
 * States and interfaces for custom coroutines: yields and syncs that report state changes through
 * events, sync modes, and a behaviour that announces when it is disabled.
 */
using System;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    public interface IYield
    {
        YieldState State { get; }
        event Action<IYield> StateChanged;
    }

    public enum YieldState
    {
        None,
        Yielding,
        Done,
        Error
    }

    public enum SyncState
    {
        Unknown,
        Sync,
        Done,
        Error,
        /// <summary>
        /// Shares value 0 with Unknown, so a default SyncState is both.
        /// </summary>
        Invalid = Unknown
    }

    public enum SyncMode
    {
        None,
        Auto,
        Mine = 2,
        Theirs,
        IndependentWait = Mine
    }

    public interface ISync
    {
        SyncState SyncState { get; }
        event Action<SyncState> StateChanged;
    }

    public interface ICustomCoroutineBehaviour
    {
        event Action<ICustomCoroutineBehaviour> OnDisabled;
    }
}
