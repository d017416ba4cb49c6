// Part of the Unity stand-in (internal, not a Unity type): the engine's bookkeeping behind the
// documented behaviour of MonoBehaviour messages, activation, coroutines, Invoke, Destroy and the frame.
// The host drives it through UnityHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Coroutine,
            AsyncOperation
        }

        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnGUI;
            public int Order;
        }

        private sealed class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Rate;
            public int Frame;
        }

        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, Messages> _messages = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string), MethodInfo> _namedMessages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly HashSet<MonoBehaviour> _enabled = new HashSet<MonoBehaviour>();
        private static MonoBehaviour[] _sorted = new MonoBehaviour[0];
        private static bool _sortedDirty;
        private static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
        private static readonly List<Behaviour> _deferred = new List<Behaviour>();
        private static int _suspended;
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Invocation> _invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, double>> _pendingDestroys = new List<KeyValuePair<Object, double>>();
        private static int _sequence;
        private static Dictionary<Type, Action> _builtIns;

        internal static int MainThreadId = -1;
        internal static readonly MainThreadContext Context = new MainThreadContext();
        internal static bool CallOnGUI;
        internal static Action<Action> OnGUIDriver;

        internal static int NextSequence() => Interlocked.Increment(ref _sequence);

        // ---- message lookup

        internal static Messages MessagesOf(Type type)
        {
            if (!_messages.TryGetValue(type, out Messages m))
            {
                m = new Messages
                {
                    Awake = Find(type, "Awake"),
                    OnEnable = Find(type, "OnEnable"),
                    Start = Find(type, "Start"),
                    Update = Find(type, "Update"),
                    LateUpdate = Find(type, "LateUpdate"),
                    FixedUpdate = Find(type, "FixedUpdate"),
                    OnDisable = Find(type, "OnDisable"),
                    OnDestroy = Find(type, "OnDestroy"),
                    OnGUI = Find(type, "OnGUI"),
                    Order = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder)))?.order ?? 0
                };
                _messages[type] = m;
            }
            return m;
        }

        private static MethodInfo Find(Type type, string name, params Type[] parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, AnyInstance, null, parameters, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        private static MethodInfo FindNamed(Type type, string name, Type parameter = null)
        {
            if (!_namedMessages.TryGetValue((type, name + parameter), out MethodInfo m))
            {
                m = parameter != null ? Find(type, name, parameter) ?? Find(type, name) : Find(type, name);
                _namedMessages[(type, name + parameter)] = m;
            }
            return m;
        }

        internal static object Call(Object target, MethodInfo method, object[] args = null)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
            return null;
        }

        /// <summary>Sends a message without argument to the awoken behaviours of an active object.</summary>
        internal static void SendToBehaviours(GameObject go, string message, object arg = null)
        {
            if (!Object.IsAlive(go) || !go.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour b in go._components.OfType<MonoBehaviour>().ToList())
            {
                if (b._awoken && !b._destroyed)
                {
                    Call(b, FindNamed(b.GetType(), message, arg?.GetType()), new[] { arg });
                }
            }
        }

        internal static void SendToTree(GameObject go, string message)
        {
            foreach (GameObject g in Subtree(go).ToList())
            {
                SendToBehaviours(g, message);
            }
        }

        internal static void SendToAll(string message, object arg = null)
        {
            foreach (GameObject go in AllSceneObjects(false).ToList())
            {
                SendToBehaviours(go, message, arg);
            }
        }

        // ---- activation (Awake, OnEnable, OnDisable)

        /// <summary>While suspended (a scene is being built, a tree cloned), Awake/OnEnable wait until the end.</summary>
        internal static void Suspend() => _suspended++;

        internal static void Resume()
        {
            if (--_suspended == 0 && _deferred.Count > 0)
            {
                List<Behaviour> deferred = _deferred.ToList();
                _deferred.Clear();
                Refresh(deferred);
            }
        }

        internal static void ComponentAdded(Component component)
        {
            if (component is Behaviour behaviour)
            {
                RefreshBehaviour(behaviour);
            }
        }

        internal static void RefreshBehaviour(Behaviour behaviour) => Refresh(new List<Behaviour> { behaviour });

        internal static void RefreshHierarchy(GameObject go)
        {
            Refresh(Subtree(go).SelectMany(g => g._components.OfType<Behaviour>()).ToList());
        }

        private static void Refresh(List<Behaviour> behaviours)
        {
            if (_suspended > 0)
            {
                _deferred.AddRange(behaviours);
                return;
            }
            foreach (Behaviour b in behaviours.OrderBy(b => MessagesOf(b.GetType()).Order).ThenBy(b => b._sequence).ToList())
            {
                if (b is MonoBehaviour script)
                {
                    UpdateState(script);
                }
                else if (!b._destroyed && b.isActiveAndEnabled != b._engineEnabled)
                {
                    // Unity's own behaviours (no script messages) learn that they were enabled.
                    b._engineEnabled = !b._engineEnabled;
                    if (b._engineEnabled)
                    {
                        b.OnEngineEnable();
                    }
                }
            }
        }

        private static void UpdateState(MonoBehaviour b)
        {
            if (b._destroyed || b._gameObject == null)
            {
                return;
            }
            Messages m = MessagesOf(b.GetType());
            if (!b._gameObject.activeInHierarchy)
            {
                if (b._enabledState)
                {
                    Disable(b, m);
                }
                if (b._coroutineCount > 0)
                {
                    StopCoroutines(b, c => true);
                }
                return;
            }
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, m.Awake);
                if (b._destroyed || !b._gameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (b._enabled && !b._enabledState)
            {
                b._enabledState = true;
                _enabled.Add(b);
                _sortedDirty = true;
                if (!b._started && !b._startPending)
                {
                    b._startPending = true;
                    _pendingStart.Add(b);
                }
                Call(b, m.OnEnable);
            }
            else if (!b._enabled && b._enabledState)
            {
                Disable(b, m);
            }
        }

        private static void Disable(MonoBehaviour b, Messages m)
        {
            b._enabledState = false;
            _enabled.Remove(b);
            _sortedDirty = true;
            Call(b, m.OnDisable);
        }

        private static MonoBehaviour[] Sorted
        {
            get
            {
                if (_sortedDirty)
                {
                    _sorted = _enabled.OrderBy(b => MessagesOf(b.GetType()).Order).ThenBy(b => b._sequence).ToArray();
                    _sortedDirty = false;
                }
                return _sorted;
            }
        }

        // ---- per-frame messages

        internal static void RunPendingStarts()
        {
            while (_pendingStart.Count > 0)
            {
                List<MonoBehaviour> batch = _pendingStart.OrderBy(b => MessagesOf(b.GetType()).Order).ThenBy(b => b._sequence).ToList();
                _pendingStart.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    b._startPending = false;
                    if (b._destroyed || !b._enabledState || b._started)
                    {
                        continue;
                    }
                    b._started = true;
                    if (Call(b, MessagesOf(b.GetType()).Start) is IEnumerator routine)
                    {
                        StartCoroutine(b, routine, "Start");
                    }
                }
            }
        }

        private static void RunMessage(Func<Messages, MethodInfo> select)
        {
            foreach (MonoBehaviour b in Sorted)
            {
                MethodInfo m = select(MessagesOf(b.GetType()));
                if (m != null && b._enabledState && b._started && !b._destroyed)
                {
                    Call(b, m);
                }
            }
        }

        internal static void RunUpdate()
        {
            RunPendingStarts();
            RunMessage(m => m.Update);
        }

        private static void RunOnGUI()
        {
            // OnGUI runs only while CallOnGUI is set, while Unity calls it on every enabled
            // behaviour that declares it.
            if (!CallOnGUI)
            {
                return;
            }
            Action pass = () => RunMessage(m => m.OnGUI);
            if (OnGUIDriver != null)
            {
                OnGUIDriver(pass);
            }
            else
            {
                pass();
            }
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner._gameObject == null || !owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
                return null;
            }
            var c = new Coroutine { _owner = owner, _routine = routine, _methodName = methodName };
            c._stack.Push(routine);
            _coroutines.Add(c);
            owner._coroutineCount++;
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c._wait = Wait.None;
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c._owner);
                    Finish(new List<Coroutine> { c });
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0)
                    {
                        Finish(new List<Coroutine> { c });
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                c._yieldFrame = Time.frameCount;
                switch (yielded)
                {
                    case WaitForSeconds seconds:
                        c._wait = Wait.Seconds;
                        c._resumeTime = Time._time + seconds.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        c._wait = Wait.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        c._wait = Wait.EndOfFrame;
                        return;
                    case Coroutine inner:
                        if (inner._done)
                        {
                            continue;
                        }
                        c._wait = Wait.Coroutine;
                        c._waitingOn = inner;
                        inner._waiters.Add(c);
                        return;
                    case AsyncOperation operation:
                        c._wait = Wait.AsyncOperation;
                        c._waitingOn = operation;
                        return;
                    case IEnumerator nested:
                        c._stack.Push(nested);
                        continue;
                    default:
                        c._wait = Wait.NextFrame;
                        return;
                }
            }
        }

        /// <summary>Ends coroutines (finished or stopped) and resumes those that waited for them.</summary>
        private static void Finish(List<Coroutine> ended)
        {
            foreach (Coroutine c in ended)
            {
                c._done = true;
                _coroutines.Remove(c);
                c._owner._coroutineCount--;
            }
            foreach (Coroutine c in ended)
            {
                List<Coroutine> waiters = c._waiters.ToList();
                c._waiters.Clear();
                foreach (Coroutine waiter in waiters)
                {
                    if (!waiter._done && waiter._wait == Wait.Coroutine && waiter._waitingOn == c)
                    {
                        Step(waiter);
                    }
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            List<Coroutine> stopped = _coroutines.Where(c => c._owner == (object)owner && match(c)).ToList();
            if (stopped.Count > 0)
            {
                Finish(stopped);
            }
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c._done && ready(c))
                {
                    Step(c);
                }
            }
        }

        /// <summary>After Update: yield null, WaitForSeconds and AsyncOperation waits, then Invoke.</summary>
        internal static void RunDelayedCalls()
        {
            int frame = Time.frameCount;
            ResumeCoroutines(c => c._yieldFrame < frame && (c._wait == Wait.NextFrame
                || (c._wait == Wait.Seconds && Time._time >= c._resumeTime)
                || (c._wait == Wait.AsyncOperation && ((AsyncOperation)c._waitingOn).isDone)));

            foreach (Invocation invocation in _invocations.ToArray())
            {
                if (!_invocations.Contains(invocation))
                {
                    continue;
                }
                if (invocation.Owner._destroyed)
                {
                    _invocations.Remove(invocation);
                    continue;
                }
                if (invocation.Frame >= frame || Time._time < invocation.Due)
                {
                    continue;
                }
                if (invocation.Rate >= 0f)
                {
                    invocation.Due += invocation.Rate;
                }
                else
                {
                    _invocations.Remove(invocation);
                }
                MethodInfo method = FindNamed(invocation.Owner.GetType(), invocation.Method);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invocation.Owner.GetType().Name + "." + invocation.Method + " couldn't be called.");
                    _invocations.Remove(invocation);
                    continue;
                }
                Call(invocation.Owner, method);
            }
        }

        // ---- Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            if (repeatRate == 0f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0.00001F)");
                return;
            }
            _invocations.Add(new Invocation { Owner = owner, Method = method, Due = Time._time + time, Rate = repeatRate, Frame = Time.frameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            _invocations.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invocations.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        // ---- destruction

        internal static void QueueDestroy(Object obj, float delay)
        {
            _pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time._time + Math.Max(0f, delay)));
        }

        internal static void ProcessDestroys()
        {
            var due = new List<Object>();
            do
            {
                due.Clear();
                for (int i = 0; i < _pendingDestroys.Count;)
                {
                    if (_pendingDestroys[i].Value <= Time._time)
                    {
                        due.Add(_pendingDestroys[i].Key);
                        _pendingDestroys.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                foreach (Object obj in due)
                {
                    DestroyNow(obj);
                }
            }
            while (due.Count > 0);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform transform:
                    Debug.LogError("Can't destroy Transform component of '" + transform.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead. Destroying the transform component is not allowed.");
                    break;
                case Component component:
                    if (component is MonoBehaviour behaviour)
                    {
                        EndBehaviour(behaviour);
                    }
                    component._gameObject._components.Remove(component);
                    component._destroyed = true;
                    break;
                case ScriptableObject scriptable:
                    Call(scriptable, Find(scriptable.GetType(), "OnDisable"));
                    Call(scriptable, Find(scriptable.GetType(), "OnDestroy"));
                    ScriptableObject._live.Remove(scriptable);
                    scriptable._destroyed = true;
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void EndBehaviour(MonoBehaviour b)
        {
            Messages m = MessagesOf(b.GetType());
            if (b._enabledState)
            {
                Disable(b, m);
            }
            if (b._awoken && !b._destroyed)
            {
                Call(b, m.OnDestroy);
            }
            StopCoroutines(b, c => true);
            CancelInvokes(b, null);
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> tree = Subtree(go).ToList();
            List<MonoBehaviour> behaviours = tree.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => b._enabledState))
            {
                Disable(b, MessagesOf(b.GetType()));
            }
            foreach (MonoBehaviour b in behaviours)
            {
                EndBehaviour(b);
            }
            Transform parent = go.transform._parent;
            if (parent != null)
            {
                parent._children.Remove(go.transform);
            }
            else
            {
                go._scene?.roots.Remove(go);
            }
            foreach (GameObject g in tree)
            {
                g._destroyed = true;
                foreach (Component c in g._components)
                {
                    c._destroyed = true;
                }
            }
        }

        // ---- searching

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform._children.ToList())
            {
                foreach (GameObject g in Subtree(child._gameObject))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<Component> Collect(GameObject go, Type type, bool children, bool includeInactive, bool selfOnly)
        {
            IEnumerable<GameObject> objects = selfOnly ? new[] { go } : Subtree(go).Where(g => includeInactive || g.activeForSearch);
            foreach (GameObject g in objects)
            {
                foreach (Component c in g._components.ToList())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static IEnumerable<Component> CollectInParents(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in Collect(t._gameObject, type, false, true, true))
                {
                    yield return c;
                }
            }
        }

        /// <summary>Every object of the loaded scenes (and DontDestroyOnLoad), parents first.</summary>
        internal static IEnumerable<GameObject> AllSceneObjects(bool includeInactive)
        {
            foreach (SceneData scene in SceneManager.LoadedWithDontDestroyOnLoad().ToList())
            {
                foreach (GameObject root in scene.roots.ToList())
                {
                    foreach (GameObject go in Subtree(root))
                    {
                        if (includeInactive || go.activeInHierarchy)
                        {
                            yield return go;
                        }
                    }
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in AllSceneObjects(includeInactive))
            {
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components.ToList())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
            foreach (ScriptableObject so in ScriptableObject._live.ToList())
            {
                if (type.IsInstanceOfType(so))
                {
                    yield return so;
                }
            }
        }

        // ---- the frame

        internal static void EnsureMainThread()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Context.MainThreadId = MainThreadId;
            if (SynchronizationContext.Current != Context)
            {
                SynchronizationContext.SetSynchronizationContext(Context);
            }
        }

        internal static void RunFrame()
        {
            EnsureMainThread();
            Time.BeginFrame();
            Context.Pump();
            RunSystem(LowLevel.PlayerLoop._current);
            // Objects passed to Destroy are removed only here, after the whole player loop, so
            // after LateUpdate, OnGUI and end-of-frame coroutines, while Unity documents
            // destruction as done before rendering.
            ProcessDestroys();
            InputStandIn.EndFrame();
            Screen.ApplyPending();
            Application.QuitIfRequested();
        }

        private static void RunSystem(PlayerLoopSystem system)
        {
            if (system.updateDelegate != null)
            {
                try
                {
                    system.updateDelegate();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            else if (system.type != null && BuiltIns.TryGetValue(system.type, out Action builtIn))
            {
                builtIn();
            }
            if (system.subSystemList == null)
            {
                return;
            }
            if (system.type == typeof(PlayerLoop.FixedUpdate))
            {
                while (Time.BeginFixedStep())
                {
                    foreach (PlayerLoopSystem sub in system.subSystemList)
                    {
                        RunSystem(sub);
                    }
                    Time.EndFixedStep();
                }
                return;
            }
            foreach (PlayerLoopSystem sub in system.subSystemList)
            {
                RunSystem(sub);
            }
        }

        /// <summary>
        /// Animators and playable directors update right after Update, before the coroutines of
        /// ScriptRunDelayedDynamicFrameRate resume, while Unity runs its internal animation update
        /// after those coroutines, just before LateUpdate.
        /// </summary>
        private static Dictionary<Type, Action> BuiltIns => _builtIns ?? (_builtIns = new Dictionary<Type, Action>
        {
            { typeof(PlayerLoop.EarlyUpdate.UpdatePreloading), SceneManager.ProcessPending },
            { typeof(PlayerLoop.EarlyUpdate.ScriptRunDelayedStartupFrame), RunPendingStarts },
            { typeof(PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate), () => RunMessage(m => m.FixedUpdate) },
            { typeof(PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate), () => ResumeCoroutines(c => c._wait == Wait.FixedUpdate) },
            { typeof(PlayerLoop.Update.ScriptRunBehaviourUpdate), () => { RunUpdate(); Playables.PlayableDirector.UpdateAll(); Animator.UpdateAll(); } },
            { typeof(PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate), RunDelayedCalls },
            { typeof(PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate), () => RunMessage(m => m.LateUpdate) },
            { typeof(PlayerLoop.PostLateUpdate.FinishFrameRendering), () =>
                {
                    Canvas.ForceUpdateCanvases();
                    RunOnGUI();
                    ResumeCoroutines(c => c._wait == Wait.EndOfFrame);
                }
            },
        });

        /// <summary>Destroys every object (with OnDisable/OnDestroy) and forgets all engine state.</summary>
        internal static void Reset()
        {
            EnsureMainThread();
            _suspended = 0;
            _deferred.Clear();
            // Objects made while others are destroyed (a service recreated by an OnDestroy) are destroyed too.
            for (int pass = 0; pass < 10 && SceneManager.LoadedWithDontDestroyOnLoad().Any(scene => scene.roots.Count > 0); pass++)
            {
                foreach (SceneData scene in SceneManager.LoadedWithDontDestroyOnLoad().ToList())
                {
                    foreach (GameObject root in scene.roots.ToList())
                    {
                        DestroyNow(root);
                    }
                }
            }
            _enabled.Clear();
            _sorted = new MonoBehaviour[0];
            _sortedDirty = false;
            _pendingStart.Clear();
            _coroutines.Clear();
            _invocations.Clear();
            _pendingDestroys.Clear();
            ScriptableObject._live.Clear();
            Context.Clear();
            CallOnGUI = false;
            OnGUIDriver = null;
        }
    }

    /// <summary>
    /// The main thread's SynchronizationContext: posted continuations run when the host pumps it once a
    /// frame, so `await` resumes on the main thread in frame order, as in Unity.
    /// </summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly object _lock = new object();
        private List<KeyValuePair<SendOrPostCallback, object>> _queue = new List<KeyValuePair<SendOrPostCallback, object>>();
        internal int MainThreadId = -1;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == MainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this call; what they post runs at the next pump.</summary>
        internal void Pump()
        {
            List<KeyValuePair<SendOrPostCallback, object>> batch;
            lock (_lock)
            {
                batch = _queue;
                _queue = new List<KeyValuePair<SendOrPostCallback, object>>();
            }
            foreach (KeyValuePair<SendOrPostCallback, object> item in batch)
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
            }
        }
    }
}
