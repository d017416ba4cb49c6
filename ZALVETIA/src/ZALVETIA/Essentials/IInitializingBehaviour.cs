using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using System.Collections;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Primarily this asset is used with binding. Any instantiated object that uses
    /// bindings will has bindings with the same parent object that will deliver data
    /// updates them. It turns out we don't want to start these events until Awake and
    /// OnEnable have finished. This interface allows you to get notification that those
    /// calls have finished.
    /// </summary>
    public interface IInitializingBehaviour : IYield
    {
        /// <summary>
        /// sendYield chooses whether a state change also raises the yield. SendStateYield raises it
        /// on its own.
        /// </summary>
        void SetState(YieldState state, bool sendYield);
        void SendStateYield();

        #region IsEnabledInHierarchy
        bool IsEnabled { get; set; }
        bool IsEnabledInHierarchy { get; }
        #endregion

        #region Awake

        /// <summary>
        /// Enumerated as a coroutine and kept in CoroutineAwakeEx, so dependents can wait for Awake
        /// to finish.
        /// </summary>
        IEnumerable AwakeEx();
        CoroutineEx CoroutineAwakeEx { get; set; }
        #endregion

        #region OnEnable
        void OnEnableEx();
        void OnDisableEx();
        #endregion
    }
}
