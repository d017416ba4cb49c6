// Stand-in for UnityEngine.Events: UnityAction and UnityEvent with runtime listeners (no persistent, inspector-set calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners are kept here, and there is no RemoveAllListeners as on Unity's
        /// UnityEventBase, so listeners can be dropped only one delegate at a time through Remove.
        /// </summary>
        private readonly List<Delegate> _listeners = new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null)
                _listeners.Add(call);
        }

        /// <summary>Removes every occurrence of the listener, as Unity does.</summary>
        protected void Remove(Delegate call)
        {
            _listeners.RemoveAll(listener => listener.Equals(call));
        }

        /// <summary>A copy, so a listener may add or remove listeners while the event is raised.</summary>
        protected Delegate[] Listeners => _listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (var listener in Listeners)
                ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0>)listener)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0, T1>)listener)(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0, T1, T2>)listener)(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (var listener in Listeners)
                ((UnityAction<T0, T1, T2, T3>)listener)(arg0, arg1, arg2, arg3);
        }
    }
}
