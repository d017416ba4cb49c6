using System;
using ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using ZALVETIA.Essentials.Dependency;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.Assertions;

namespace ZALVETIA.Essentials {

    public class InitializationBehaviour : MonoBehaviour, IInitializingBehaviour, IYield, ICustomCoroutineBehaviour, IDependencyObject, IServiceName {
        [SerializeField] private string _injectName = "";


        private List<IDependencyObject> dependencies;
        private HashSet<IDependencyObject> _dirtyDependencies;
        private HashSet<IDependencyObject> _currentDirtyDependenciesCheck;

        protected virtual bool isSingleton {
            get { return false; }
        }

        private static Stack<HashSet<IDependencyObject>> _dirtyDependenciesCache = new Stack<HashSet<IDependencyObject>>(512);

        private readonly Action<IDependencyObject> delegate_dependencyChanged;
        private object _deferredDependencyHandle;
        private readonly DependencyAction delegate_deferredDependencyChanged;
        private readonly Func<IBinding, Binding.Data> delegate_ReturnPreviousIfChanged;

        private string onBeforeBindingChangedProfilerSampleName;
        private string onServiceChangedProfilerSampleName;

        public string InjectName {
            get { return _injectName; }
        }

        public int HierarchyDepth {
            get; 
            private set;
        }

        public int DependencyDepth {
            get;
            private set;
        }

        CoroutineEx IInitializingBehaviour.CoroutineAwakeEx { get; set; }

        protected ReadOnlyCollection<IDependencyObject> Dependencies { get; private set; }
        public bool IsEnabledInHierarchy {
            get { return GetState(InitializationBehaviourState.IsEnabledInHierarchy); }
            protected set { SetState(InitializationBehaviourState.IsEnabledInHierarchy, value); }
        }

        bool IInitializingBehaviour.IsEnabled {
            get { return enabled; }
            set { enabled = value; }
        }

        private bool _wasEnabled {
            get { return GetState(InitializationBehaviourState.WasEnabled); }
            set { SetState(InitializationBehaviourState.WasEnabled, value); }
        }

        string IServiceName.InjectName {
            get {
                return _injectName;
            }
        }


        private readonly List<Action<IDependencyObject>> changedCallbacks = new List<Action<IDependencyObject>>();

        YieldState IYield.State {
            get { return _yieldState; }
        }

        private YieldState _yieldState;

        protected YieldState YieldState => _yieldState;

        private InitializationBehaviourState _states;

        private bool _sentStateChanged {
            get { return GetState(InitializationBehaviourState.SentStateChanged); }
            set { SetState(InitializationBehaviourState.SentStateChanged, value); }
        }

        private bool _isChangeOverride {
            get { return GetState(InitializationBehaviourState.IsChangeOverride); }
            set { SetState(InitializationBehaviourState.IsChangeOverride, value); }
        }


        public InitializationBehaviour() {
            HierarchyDepth = -1;
            delegate_deferredDependencyChanged = _deferredDependencyChanged;
            delegate_dependencyChanged = dependencyChanged;
            delegate_ReturnPreviousIfChanged = ReturnPreviousIfDirty;
        }

        protected virtual void Awake() {
            Assert.IsTrue(Application.isPlaying, GetType().Name + " this object is disabled. Should to enabled first of all, to enable the change detection.");
#if ENABLE_PROFILER
            CacheProfilerSampleNames();
#endif
        }

        private bool GetState(InitializationBehaviourState state) {
            return (_states & state) == state;
        }

        private void SetState(InitializationBehaviourState state, bool value) {
            if(value) {
                _states |= state;
            } else {
                _states &= ~state;
            }
        }

        [ContextMenu("Reset Inject Name")]
        public void ResetInjectName() {
            _injectName = GetType().Name;
            if(_injectName.EndsWith("_Binding")) {
                _injectName = _injectName.Substring(0, _injectName.Length - "_Binding".Length);
            }
        }

        [Obsolete("Use OnEnableEx!")]
        protected void OnEnable() {
            if (!Application.isPlaying) {
                return;
            }

            if(HierarchyDepth < 0) {
                HierarchyDepth = 0;
                Transform current = transform; 
                while (current != null) {
                    current = current.parent;
                    HierarchyDepth++;
                }
            }

            Initializer.NotifyEnabled(this);
        }

        [Obsolete("Use OnDisableEx!")]
        protected void OnDisable() {
            if(!Application.isPlaying) {
                return;
            }
            if(onDisabledCallbacks != null) {
                List<Action<ICustomCoroutineBehaviour>> cb = onDisabledCallbacks;
                onDisabledCallbacks = null;
                for (int i = 0; i < cb.Count; i++)
                {
                    cb[i](this);
                }
                cb.Clear();
                _Coroutine_OnDisabledCache.Push(cb);
            }
            
            Initializer.NotifyDisabled(this);

            
        }

        

        IEnumerable IInitializingBehaviour.AwakeEx() {
            return AwakeEx();
        }

        protected virtual IEnumerable AwakeEx() {
            return Enumerator.Enumerable_DoNothing;
        }

        void IInitializingBehaviour.OnEnableEx() {
            IsEnabledInHierarchy = true;
            if(!_wasEnabled) {
                _wasEnabled = true;
                //Performance: ignore if no has dependencies
                if(Dependencies != null) {
                    for (int i = 0; i < dependencies.Count; i++) {
                        UpdateDependencyDepth(dependencies[i], false);
                    }
                }
            }

            PreOnEnableEx();

            if(!IsEnabledInHierarchy) {
                //Disabled on PreOnEnableEx;
                return;
            }


            OnEnableEx();

            Func<IBinding, Binding.Data> oldCheck = Binding.CheckDataToReturn;
            try {
                _isChangeOverride = true;
                Binding.CheckDataToReturn = null;

                OnServiceChanged();
            } finally {
                Binding.CheckDataToReturn = oldCheck;
                _isChangeOverride = false;
            }

            if(dependencies != null) {
                for (int i = 0; i < dependencies.Count; i++) {
                    _RegisterDependencyDeferredChangedCallback(dependencies[i], false);
                }
            } 
            
        }

        protected virtual void OnEnableEx() {
        }

        internal virtual void PreOnEnableEx()
        {
            
        }

        void IInitializingBehaviour.OnDisableEx() {
            if(_deferredDependencyHandle != null) {
                DependencySynchronizer.Remove(_deferredDependencyHandle);
                _deferredDependencyHandle = null;
            }
            if(dependencies != null) {
                for (int i = 0; i < dependencies.Count; i++) {
                    _UnRegisterDependencyDeferredChangedCallback(dependencies[i], false);
                }
            }
            Func<IBinding, Binding.Data> oldCheck = Binding.CheckDataToReturn;
            try {
                _currentDirtyDependenciesCheck = _dirtyDependencies;
                _dirtyDependencies = null;
                _isChangeOverride = true;
                Binding.CheckDataToReturn = delegate_ReturnPreviousIfChanged;
                OnBeforeBindingChanged();
            } finally {
                _isChangeOverride = false;
                if(_currentDirtyDependenciesCheck != null) {
                    _currentDirtyDependenciesCheck.Clear();
                    _dirtyDependenciesCache.Push(_currentDirtyDependenciesCheck);
                }
                Binding.CheckDataToReturn = oldCheck;
            }

            OnDisableEx();
            IsEnabledInHierarchy = false;
        }

        protected virtual void OnDisableEx() {
        }

        protected void RegisterDependencyDeferredChangedCallback(IDependencyObject obj) {
            if(dependencies == null) {
                dependencies = new List<IDependencyObject>();
                Dependencies = new ReadOnlyCollection<IDependencyObject>(dependencies);
            } else {
                if(dependencies.Contains(obj)) {
                    return;
                }
            }

            dependencies.Add(obj);
            _RegisterDependencyDeferredChangedCallback(obj, true);
        }

        private void _RegisterDependencyDeferredChangedCallback(IDependencyObject obj, bool updateDepth) {
            if(updateDepth) {
                UpdateDependencyDepth(obj, false);
            }
            obj.Changed -= delegate_dependencyChanged;
            obj.Changed += delegate_dependencyChanged;

        }

        protected void UnRegisterDependencyDeferredChangedCallback(IDependencyObject obj) {
            _UnRegisterDependencyDeferredChangedCallback(obj, true);
        }

        private void _UnRegisterDependencyDeferredChangedCallback(IDependencyObject obj, bool removeDependency) {
            obj.Changed -= delegate_dependencyChanged;
            if(dependencies == null) {
                return;
            }
            if(removeDependency) {
                dependencies.Remove(obj);
            }
        }

        [Obsolete("UseOnDestroyEx!")]
        protected void OnDestroy() {
            if (!Application.isPlaying) {
                return;
            }
            IInitializingBehaviour behaviour = this;
            try {
                if(behaviour.CoroutineAwakeEx != null) {
                    behaviour.CoroutineAwakeEx.Stop();
                    behaviour.CoroutineAwakeEx = null;
                }

                if (this.IsEnabledInHierarchy) {
                    Initializer.NotifyDisabled(behaviour);
                }

                if(behaviour.State != YieldState.None) {
                    OnDestroyEx();
                    ReleaseStateChangedCallback(stateChangedCallbacks);
                    stateChangedCallbacks = null;
                    behaviour.SetState(YieldState.None, false);
                }
            } finally {
                if(dependencies != null) {
                    dependencies.Clear();
                }
                HierarchyDepth = -1;
                _states = 0;
            }
        }

        protected virtual void OnDestroyEx() {
        }

        private void UpdateDependencyDepth(IDependencyObject obj, bool setChanged) {
            int depth = obj.DependencyDepth;
            if(DependencyDepth <= depth) {
                DependencyDepth = depth + 1;
                if(setChanged) {
                    SetChanged();
                }
            }
        }

        private void dependencyChanged(IDependencyObject obj)
        {
            if (!IsEnabledInHierarchy)
            {
                return;
            }
            UpdateDependencyDepth(obj, true);

            if (_yieldState == YieldState.Done)
            {
                if (_dirtyDependencies == null)
                {
                    if (_dirtyDependenciesCache.Count > 0)
                    {
                        _dirtyDependencies = _dirtyDependenciesCache.Pop();
                    }
                    else
                    {
                        _dirtyDependencies = new HashSet<IDependencyObject>();
                    }
                }
                _dirtyDependencies.Add(obj);

                if (_deferredDependencyHandle == null)
                {
                    //Adiciona na fila de deferred.
                    _deferredDependencyHandle = DependencySynchronizer.Add(delegate_deferredDependencyChanged, 0, HierarchyDepth, DependencyDepth);
                }
            }
        }

        private void _deferredDependencyChanged()   {
            _deferredDependencyHandle = null;
            _currentDirtyDependenciesCheck = _dirtyDependencies;
            _dirtyDependencies = null;
            Func<IBinding, Binding.Data> oldCheck = Binding.CheckDataToReturn;
            try {
                Binding.CheckDataToReturn = delegate_ReturnPreviousIfChanged;
                OnBeforeBindingChanged();
                Binding.CheckDataToReturn = null;
                OnServiceChanged();
            } finally {
                Binding.CheckDataToReturn = oldCheck;
                if (_currentDirtyDependenciesCheck != null) {
                    _currentDirtyDependenciesCheck.Clear();
                    _dirtyDependenciesCache.Push(_currentDirtyDependenciesCheck);
                    _currentDirtyDependenciesCheck = null;
                }
            }
        }

        private Binding.Data ReturnPreviousIfDirty(IBinding binding) {
            if(_currentDirtyDependenciesCheck != null && _currentDirtyDependenciesCheck.Contains(binding)) {
                return Binding.Data.Previous;
            }
            return Binding.Data.Current;
        }

        protected virtual void OnBeforeBindingChanged() {
        }

        protected virtual void OnServiceChanged() {
        }
        
        private static readonly Stack<List<Action<IYield>>> _callbackStateChangedCache = new Stack<List<Action<IYield>>>();
        private List<Action<IYield>> stateChangedCallbacks;
        private static readonly Stack<List<Action<ICustomCoroutineBehaviour>>> _Coroutine_OnDisabledCache = new Stack<List<Action<ICustomCoroutineBehaviour>>>();
        private List<Action<ICustomCoroutineBehaviour>> onDisabledCallbacks;

        public CoroutineEx StartCoroutine(IEnumerable coroutine)
        {
            if (((IYield)this).State != YieldState.Yielding)
            {
                return CoroutineEx.Start(this, coroutine, null);
            }
            else
            {
                return CoroutineEx.Start(this, coroutine, Initializer.Instance);
            }
        }

        public void StartCoroutine(IEnumerable coroutine, out CoroutineEx co)
        {
            if (((IYield)this).State != YieldState.Yielding)
            {
                CoroutineEx.Start(this, coroutine, out co, null);
            }
            else
            {
                CoroutineEx.Start(this, coroutine, out co, Initializer.Instance);
            }
        }

        [Obsolete("Return type should be IEnumerable")]
        public CoroutineEx StartCoroutine(IEnumerator coroutine)
        {
            if (((IYield)this).State != YieldState.Yielding)
            {
                return CoroutineEx.Start(this, coroutine, null);
            }
            else
            {
                return CoroutineEx.Start(this, coroutine, Initializer.Instance);
            }
        }

        protected bool AreAllDependenciesBound()  {
            if(Dependencies != null) {
                for (int i = 0; i < Dependencies.Count; i++) {
                    IBinding binding = Dependencies[i] as IBinding;
                    if(binding != null && !binding.IsBound) {
                        return false;
                    }
                }
            }

            return true;
        }
        
        private static List<Action<IYield>> GetStateChangedCallback() {
            if(_callbackStateChangedCache.Count > 0) {
                return _callbackStateChangedCache.Pop();
            }

            return new List<Action<IYield>>();
        }
        
        event Action<ICustomCoroutineBehaviour> ICustomCoroutineBehaviour.OnDisabled {
            add {
                if (onDisabledCallbacks == null)
                {
                    if (_Coroutine_OnDisabledCache.Count > 0)
                    {
                        onDisabledCallbacks = _Coroutine_OnDisabledCache.Pop();
                    }
                    else
                    {
                        onDisabledCallbacks = new List<Action<ICustomCoroutineBehaviour>>(16);
                    }
                }
                onDisabledCallbacks.Add(value);
            }

            remove
            {
                if (onDisabledCallbacks == null)
                {
                    return;
                }
                onDisabledCallbacks.Remove(value);
                if (onDisabledCallbacks.Count == 0)
                {
                    _Coroutine_OnDisabledCache.Push(onDisabledCallbacks);
                    onDisabledCallbacks = null;
                }
            }
        }

        void IInitializingBehaviour.SetState(YieldState state, bool sendYield) {
            if (_yieldState == state) {
                return;
            }

            _yieldState = state;
            _sentStateChanged = sendYield;
            if (sendYield) {
                SendStateChanged();
            }
        }

        event Action<IYield> IYield.StateChanged {
            add {
                if(stateChangedCallbacks == null) {
                    stateChangedCallbacks = GetStateChangedCallback();
                }
                stateChangedCallbacks.Add(value);
            }
            remove {
                if(stateChangedCallbacks == null) {
                    return;
                }
                stateChangedCallbacks.Remove(value);
                if(stateChangedCallbacks.Count == 0) {
                    ReleaseStateChangedCallback(stateChangedCallbacks);
                    stateChangedCallbacks = null;
                }
            }
        }

        public event Action<IDependencyObject> Changed {
            add {
                if(!changedCallbacks.Contains(value)) {
                    changedCallbacks.Add(value);
                }


            }
            remove {
                int i = changedCallbacks.IndexOf(value);
                if(i != -1) {
                    changedCallbacks[i] = changedCallbacks[changedCallbacks.Count - 1];
                    changedCallbacks.RemoveAt(changedCallbacks.Count - 1);
                }
            }


        }

        /// <summary>
        /// Ask to binding to set a new value.
        /// </summary>
        public void SetChanged() {
            for (int i = 0; i < changedCallbacks.Count; i++)  {
                changedCallbacks[i](this);
            }
        }


        public CoroutineEx SetChanged(float absoluteTime) {
            return StartCoroutine(_delayedSetDirty(absoluteTime));
        }

        private IEnumerable _delayedSetDirty(float absoluteTime) {
            while (Time.time < absoluteTime) {
                yield return new WaitForSeconds(Mathf.Max(0,Time.time - absoluteTime));
            }
            yield return null;
            SetChanged();
        }

        [Obsolete("Use only to debug.")]
        public bool CheckPath(string path) {
            return StringHelper.Path(this).Contains(path);
        }

        [Obsolete("Use only to debug.")]
        public void NoOp(object log = null) {
            if(log != null) {
                Debug.LogWarning(Time.frameCount + ": " + log + "\n" + StringHelper.Path(this), this);
            }
        }

        [System.Diagnostics.Conditional("ENABLE_PROFILER")]
        private void CacheProfilerSampleNames() {
            string t = GetType().ToString();
            onBeforeBindingChangedProfilerSampleName = t + ".OnBeforeBindingChanged";
            onServiceChangedProfilerSampleName = t + ".OnServiceChanged";
        }
        
        private static void ReleaseStateChangedCallback(List<Action<IYield>> callback) {
            if (callback == null) {
                return;
            }
            callback.Clear();
            _callbackStateChangedCache.Push(callback);
        }

        void IInitializingBehaviour.SendStateYield() {
            _sentStateChanged = true;
            SendStateChanged();
        }
        
        private void SendStateChanged() {
            if(stateChangedCallbacks == null) {
                return;
            }
            List<Action<IYield>> delegates = GetStateChangedCallback();
            delegates.AddRange(stateChangedCallbacks);

            for (int i = 0; i < delegates.Count; i++) {
                try {
                    delegates[i](this);
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            ReleaseStateChangedCallback(delegates);
        }

        protected bool HasChanged(IDependencyObject dependency1) {
            IBinding binding = dependency1 as IBinding;
            if(binding != null && !binding.IsBound) {
                return false;
            }
            if(_isChangeOverride) {
                return true;
            }
            
            return _currentDirtyDependenciesCheck.Contains(dependency1);
        }

        protected bool HasChanged(IDependencyObject dependency1, IDependencyObject dependency2) {
            IBinding binding1 = dependency1 as IBinding;
            IBinding binding2 = dependency2 as IBinding;

            if((binding1 != null && !binding1.IsBound || binding2 != null && !binding2.IsBound)) {
                return false;
            } 
            if(_isChangeOverride) {
                return true;
            }
            
            return _currentDirtyDependenciesCheck.Contains(dependency1) || _currentDirtyDependenciesCheck.Contains(dependency2);
        }

        protected bool HasChanged(IDependencyObject dependency1, IDependencyObject dependency2, IDependencyObject dependency3) {
            IBinding binding1 = dependency1 as IBinding;
            IBinding binding2 = dependency2 as IBinding;
            IBinding binding3 = dependency3 as IBinding;

            if((binding1 != null && !binding1.IsBound) || (binding2 != null && !binding2.IsBound) || (binding3 != null && !binding3.IsBound)) {
                return false;
            } 

            if(_isChangeOverride) {
                return true;
            }
            
            return _currentDirtyDependenciesCheck.Contains(dependency1) || _currentDirtyDependenciesCheck.Contains(dependency2) || _currentDirtyDependenciesCheck.Contains(dependency3);
        }

        protected bool HasChanged(params IDependencyObject[] dependencies) {
            for (int i = 0; i < dependencies.Length; i++) {
                IBinding binding = dependencies[i] as IBinding;
                if(binding != null && !binding.IsBound) {
                    return false;
                }
            }
            if(_isChangeOverride) {
                return true;
            }

            for (int i = 0; i < dependencies.Length; i++) {
                IDependencyObject check = dependencies[i];
                if(_currentDirtyDependenciesCheck.Contains(check)) {
                    return true;
                }
            }
            return false;
        }

        protected bool IsChanging(IBinding binding1) {
            if (!binding1.IsBound) {
                return false;
            }
            if (_isChangeOverride) {
                return true;
            }
            
            return _currentDirtyDependenciesCheck.Contains(binding1) && binding1.IsChanging;
        }

        protected bool IsChanging(IBinding binding1, IBinding binding2) {
            if(!binding1.IsBound || !binding2.IsBound) {
                return false;
            }
            if(_isChangeOverride) {
                return true;
            }

            
            return (binding1.IsChanging && _currentDirtyDependenciesCheck.Contains(binding1)) || (binding2.IsChanging && _currentDirtyDependenciesCheck.Contains(binding2));
        }

        protected bool IsChanging(IBinding binding1, IBinding binding2, IBinding binding3) {
            if(!binding1.IsBound || !binding2.IsBound || !binding3.IsBound) {
                return false;
            }
            if(_isChangeOverride) {
                return true;
            }

            
            return (binding1.IsChanging && _currentDirtyDependenciesCheck.Contains(binding1)) || (binding2.IsChanging && _currentDirtyDependenciesCheck.Contains(binding2)) || (binding3.IsChanging && _currentDirtyDependenciesCheck.Contains(binding3));
        }

        protected bool IsChanging(params IBinding[] bindings) {
            for (int i = 0; i < bindings.Length; i++) {
                if(!bindings[i].IsBound) {
                    return false;
                }
            }
            if(_isChangeOverride) {
                return true;
            }

            for (int i = 0; i < bindings.Length; i++) {
                IBinding check = bindings[i];
                if(check.IsChanging && _currentDirtyDependenciesCheck.Contains(check)) {
                    return true;
                }
            }
            return false;
        }

        protected IYield GetService<T>(out T service, string name = null, bool startAtParent = false, bool logErrorWhenNotFound = true, bool registerOnChange = true) {
            IYield yield = TryGetService(out service, name, startAtParent);
            if(service != null) {
                if(_yieldState == YieldState.Yielding && registerOnChange) {
                    IDependencyObject dependency = service as IDependencyObject;
                    if(dependency != null) {
                        if(dependencies == null) {
                            dependencies = new List<IDependencyObject>();
                            Dependencies = new ReadOnlyCollection<IDependencyObject>(dependencies);
                        }
                        dependencies.Add(dependency);
                    }
                }
            } else {
                if(logErrorWhenNotFound) {
                    if(string.IsNullOrEmpty(name)) {
                        Debug.LogError("Could not inject " + StringHelper.Quoted(typeof(T)) + " into " + StringHelper.Path(this), this);
                    } else {
                        Debug.LogError("Could not inject " + StringHelper.Quoted(typeof(T)) + " named " + StringHelper.Quoted(name) + " into " + StringHelper.Path(this), this);
                    }
                }

            }

            return yield;
        }

        protected IYield TryGetService<T>(out T service, string name = null, bool startAtParent = false) {
            service = Injection.Get<T>(this, name, startAtParent);
            if((object)service == this) {
                return Yield.Done;
            }

            IInitializingBehaviour initializingBehaviour = service as IInitializingBehaviour;
            if(initializingBehaviour != null) {
                Initializer.StartInitialization(initializingBehaviour, false);
                return initializingBehaviour;
            }
            IYield yieldService = service as IYield;
            if(yieldService != null) {
                return yieldService;
            }

            return Yield.Done;
        }

        protected T GetService<T>(string name = null) {
            return Injection.Get<T>(this, name);
        }

        protected IYield WaitForService<T>(string name = null) {
            return this.GetService(out T service, name, logErrorWhenNotFound: true);
        }

        protected IEnumerable WaitForServiceAlive<T>(string name = null) {
            T service;
            do {
                this.GetService(out service, name, logErrorWhenNotFound: false);
                if(service == null) {
                    yield return null;
                }
            } while(service == null);
        }

        protected IEnumerable WaitForServiceToAwake<T>(string name = null) where T : IInitializingBehaviour{
            this.GetService(out T service, name, logErrorWhenNotFound: true);
            while(!service.IsInitialized()) {
                yield return null;
            }
        }

        protected IEnumerable WaitForServiceToAwake(IInitializingBehaviour behaviour) {
            while(!behaviour.IsInitialized()) {
                yield return null;
            }
        }

        protected IEnumerable WaitForServiceSync<T>(string name = null) {
            this.GetService(out T service, name, logErrorWhenNotFound: false);
            if(service == null) {
                Debug.LogWarningFormat(this, "Service of Type {0} not found! {1}", StringHelper.Quoted(typeof(T).ToString()), this);
                yield break;
            }
            if(service is ISync) {
                ISync sync = (ISync)service;
                while(sync.SyncState != SyncState.Done && sync.SyncState != SyncState.Error) {
                    yield return null;
                }
            }
            yield break;
        }
        
        public static IEnumerable WaitForServiceSync(SyncInitializationBehaviour behaviour) {
            while (behaviour != null && behaviour.SyncState != SyncState.Done && behaviour.SyncState != SyncState.Error) {
                yield return null;
            }
        }

        private static ReuseableEnumerable WaitAll_Init(object baseAwakeEx) {
            ReuseableEnumerable reuseable = baseAwakeEx as ReuseableEnumerable;
            if(reuseable == null) {
                reuseable = ReuseableEnumerable.GetInstance();
                WaitAll_Add(reuseable, baseAwakeEx);
            }
            return reuseable;
        }

        private static void WaitAll_Add(ReuseableEnumerable reuseable, object obj) {
            if(obj != Enumerator.Enumerable_DoNothing && obj != Enumerator.Enumerator_DoNothing && !(obj is IBinding)) {
                reuseable.Add(obj);
            }
        }

        private static IEnumerable WaitAll_Return(ReuseableEnumerable reuseable) {
            if(reuseable.Count == 0) {
                reuseable.Reset();
                return Enumerator.Enumerable_DoNothing;
            }
            return reuseable;
        }

        protected static IEnumerable WaitAll(IEnumerable a) {
            return a;
        }

        protected static IEnumerable WaitAll(object a) {
            return WaitAll_Return(WaitAll_Init(a));
        }

        protected static IEnumerable WaitAll(object a, object b) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(object a, object b, object c) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            WaitAll_Add(reuseable, c);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(object a, object b, object c, object d) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            WaitAll_Add(reuseable, c);
            WaitAll_Add(reuseable, d);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(object a, object b, object c, object d, object e) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            WaitAll_Add(reuseable, c);
            WaitAll_Add(reuseable, d);
            WaitAll_Add(reuseable, e);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(object a, object b, object c, object d, object e, object f) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            WaitAll_Add(reuseable, c);
            WaitAll_Add(reuseable, d);
            WaitAll_Add(reuseable, e);
            WaitAll_Add(reuseable, f);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(object a, object b, object c, object d, object e, object f, object g) {
            ReuseableEnumerable reuseable = WaitAll_Init(a);
            WaitAll_Add(reuseable, b);
            WaitAll_Add(reuseable, c);
            WaitAll_Add(reuseable, d);
            WaitAll_Add(reuseable, e);
            WaitAll_Add(reuseable, f);
            WaitAll_Add(reuseable, g);
            return WaitAll_Return(reuseable);
        }

        protected static IEnumerable WaitAll(params object[] objects) {
            return objects;
        }
    }
}
