namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Implement a custom to listen for when the app states. We use hook the global monobehaviour
    /// functions to be able to hook into all objects that use those functions.
    /// 
    /// I.e.,  if an object has OnApplicationPause then it should use AppState.OnApplicationPause to be
    /// hooked into that processing.
    /// </summary>
    public interface IAppStateListener
    {
        /// <summary>
        /// Sets the sequence of listeners. This matters because a listener returning true stops the
        /// ones after it.
        /// </summary>
        int Order { get; }
        /// <summary>
        /// Return true to prevent other processing. I.e., if our listener hears this world should quit then set
        /// it's return to true to stop other listeners from trying to sending quit.
        /// </summary>
        /// <param name="stateChange"></param>
        /// <returns></returns>
        bool ApplicationStateChange(AppStateHandler.ApplicationState stateChange);
    }
}
