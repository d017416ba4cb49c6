namespace ZALVETIA.Essentials
{
    /// <summary>
    /// A singleton service with a SystemState. It initializes itself once enabled and
    /// de-initializes when destroyed; each change of State notifies its dependents.
    /// </summary>
    public class SingletonSystem<T> : SingletonInitializationBehaviour<T>, ISingletonSystem where T : InitializationBehaviour
    {
        public static bool DebugLog;

        private SystemState _state;

        public SystemState State
        {
            get { return _state; }
            protected set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                SetChanged();
            }
        }

        /// <summary>
        /// True while the system is still initializing.
        /// </summary>
        public bool InitializationPending => State == SystemState.Initializing;

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            SingletonSystemRegistry.SingletonSystems.AddDistinct(this);
            Initialize(false);
        }

        protected override void OnDestroyEx()
        {
            DeInitialize();
            SingletonSystemRegistry.SingletonSystems.Remove(this);
            base.OnDestroyEx();
        }

        public void Initialize()
        {
            Initialize(true);
        }

        /// <summary>
        /// userAction is true when asked for from outside (Initialize()), false on the system's own start.
        /// </summary>
        protected virtual void Initialize(bool userAction)
        {
            State = SystemState.Initialized;
        }

        public virtual void DeInitialize()
        {
            State = SystemState.NotInitialized;
        }
    }
}
