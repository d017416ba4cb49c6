using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Runs the staged start of every IInitializingBehaviour: the state is Yielding before AwakeEx
    /// runs as a coroutine, and once it is Done OnEnableEx follows while the behaviour is enabled,
    /// parents first. While a Lock() is held, enables and activations wait for the outermost unlock.
    /// </summary>
    public static class Initializer
    {
        private static int _lockCount;
        private static readonly List<IInitializingBehaviour> _pendingEnables = new List<IInitializingBehaviour>();
        private static readonly List<GameObject> _pendingActivations = new List<GameObject>();
        private static readonly HashSet<IInitializingBehaviour> _enableWhenDone = new HashSet<IInitializingBehaviour>();
        private static InitializerHost _instance;

        /// <summary>
        /// Always active host for the coroutines of behaviours that are still initializing, which may
        /// sit on inactive objects.
        /// </summary>
        public static MonoBehaviour Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject(GameObjectHelper.GetInstanceName(nameof(Initializer)), typeof(InitializerHost));
                    Object.DontDestroyOnLoad(go);
                    _instance = go.GetComponent<InitializerHost>();
                }
                return _instance;
            }
        }

        public static bool IsLocked => _lockCount > 0;

        public static void NotifyEnabled(IInitializingBehaviour behaviour)
        {
            _enableWhenDone.Add(behaviour);
            if (_lockCount > 0)
            {
                _pendingEnables.AddDistinct(behaviour);
                return;
            }
            Enable(behaviour);
        }

        public static void NotifyDisabled(IInitializingBehaviour behaviour)
        {
            _enableWhenDone.Remove(behaviour);
            _pendingEnables.Remove(behaviour);
            if (behaviour.IsEnabledInHierarchy)
            {
                behaviour.OnDisableEx();
            }
        }

        /// <summary>
        /// Starts AwakeEx once. With enable false (a lazy start by a dependent) OnEnableEx only follows
        /// if the behaviour has been or gets enabled.
        /// </summary>
        public static void StartInitialization(IInitializingBehaviour behaviour, bool enable = false)
        {
            if (enable)
            {
                _enableWhenDone.Add(behaviour);
            }
            if (behaviour.State != YieldState.None)
            {
                return;
            }

            // Yielding before AwakeEx runs, so the services it asks for are recorded as dependencies.
            behaviour.SetState(YieldState.Yielding, false);
            CoroutineEx coroutine = CoroutineEx.Start((MonoBehaviour)behaviour, behaviour.AwakeEx(), Instance);
            behaviour.CoroutineAwakeEx = coroutine;
            if (coroutine.IsFinished())
            {
                AwakeExFinished(behaviour, coroutine);
            }
            else
            {
                coroutine.StateChanged += x => AwakeExFinished(behaviour, coroutine);
            }
        }

        public static UnlockOnDispose Lock()
        {
            _lockCount++;
            return new UnlockOnDispose(true);
        }

        public static void ActivateOnUnlock(GameObject go)
        {
            if (_lockCount > 0)
            {
                _pendingActivations.Add(go);
            }
            else
            {
                go.SetActive(true);
            }
        }

        internal static void Unlock()
        {
            if (_lockCount == 1)
            {
                // Activated while still locked, so all of their Awake()s run before any of them is enabled.
                while (_pendingActivations.Count > 0)
                {
                    var activations = _pendingActivations.ToArray();
                    _pendingActivations.Clear();
                    foreach (var go in activations)
                    {
                        if (go != null)
                        {
                            go.SetActive(true);
                        }
                    }
                }
            }
            _lockCount--;

            while (_lockCount == 0 && _pendingEnables.Count > 0)
            {
                var enables = _pendingEnables.OrderBy(x => ((DefaultExecutionOrder)System.Attribute.GetCustomAttribute(x.GetType(), typeof(DefaultExecutionOrder)))?.order ?? 0)
                    .ThenBy(x => (x as InitializationBehaviour)?.HierarchyDepth ?? 0).ToArray();
                _pendingEnables.Clear();
                // Each starts and is enabled in Unity's order (execution order, then the object's), as Unity
                // runs Awake and OnEnable; it starts locked, so one that a dependent starts early (a Brick
                // asked for by its active binding) still waits for its turn behind the components before it.
                foreach (var behaviour in enables)
                {
                    if (behaviour as Object != null)
                    {
                        _lockCount++;
                        StartInitialization(behaviour, true);
                        _lockCount--;
                        Enable(behaviour);
                    }
                }
            }
        }

        private static void Enable(IInitializingBehaviour behaviour)
        {
            if (behaviour.IsEnabledInHierarchy)
            {
                return;
            }
            if (behaviour.State == YieldState.None)
            {
                StartInitialization(behaviour, true);
            }
            else if (behaviour.State == YieldState.Done && WantsEnable(behaviour))
            {
                try
                {
                    behaviour.OnEnableEx();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e, behaviour as Object);
                }
            }
        }

        /// <summary>
        /// A behaviour started lazily by a dependent is enabled as well when it is enabled on an active
        /// object whose OnEnable is still to come in the same activation, so its dependents resume after
        /// its OnEnableEx.
        /// </summary>
        private static bool WantsEnable(IInitializingBehaviour behaviour)
        {
            return behaviour.IsEnabled && ((Component)behaviour).gameObject.activeInHierarchy;
        }

        private static void AwakeExFinished(IInitializingBehaviour behaviour, CoroutineEx coroutine)
        {
            if (behaviour.CoroutineAwakeEx == coroutine)
            {
                behaviour.CoroutineAwakeEx = null;
            }
            if (coroutine.State == YieldState.Error)
            {
                behaviour.SetState(YieldState.Error, true);
                return;
            }

            behaviour.SetState(YieldState.Done, false);
            if (_lockCount > 0)
            {
                if (_enableWhenDone.Contains(behaviour))
                {
                    _pendingEnables.AddDistinct(behaviour);
                }
            }
            else
            {
                Enable(behaviour);
            }
            // Raised after OnEnableEx, so dependents resume with the service's data bound.
            behaviour.SendStateYield();
        }

        private sealed class InitializerHost : MonoBehaviour
        {
        }
    }
}
