/*
 * A component that holds one computed value, recomputes it through GetData and tells listeners
 * when it changes. Recomputes run immediately on enable and on service change, or are deferred
 * through DependencySynchronizer by UpdateBinding. Once SetData applies a new value it sets
 * _isChanging and queues _finishUpdate. Until that runs, any further change is only queued as
 * another deferred recompute. Values that are IDependencyObject are watched, so their own Changed
 * event marks this binding changed too.
 */
using ZALVETIA.Essentials.Coroutines;
using ZALVETIA.Essentials.Dependency;
using System;
using System.Collections;

namespace ZALVETIA.Essentials
{
    
    public class Binding<TData> : InitializationBehaviour, IBinding<TData>
    {
        /// <summary>
        /// Built once in the constructor and reused for every synchronizer Add and event
        /// subscription, so Remove and -= get the same delegate instances.
        /// </summary>
        readonly DependencyAction delegate_deferredUpdateBinding;
        readonly DependencyAction delegate_finishUpdate;
        readonly Action<IDependencyObject> delegate_OnDataCalledSetChanged;

        /// <summary>
        /// Handle of the pending deferred recompute; non-null means one is queued, so UpdateBinding
        /// never queues a second.
        /// </summary>
        object _handleUpdateBinding;
        TData _dataCurrent;
        /// <summary>
        /// True from the moment SetData applies a value until _finishUpdate runs; while true, new
        /// values are deferred instead of applied.
        /// </summary>
        bool _isChanging;
        protected bool _isBound;
        public TData DataPrevious { get; private set; }
        public TData DataCurrent { 
            get => _dataCurrent; 
            private set
            {
                // When not bound, the assignment always runs even for an equal value, so IsBound
                // gets recomputed.
                if (!IsBound || !Equals(value, _dataCurrent))
                {
                    if (_dataCurrent is IDependencyObject)
                    {
                        (_dataCurrent as IDependencyObject).Changed -= delegate_OnDataCalledSetChanged;
                    }
                    // A UnityEngine.Object for which IsNull() is true is stored as default, so
                    // IsBound comes out false.
                    if (value is UnityEngine.Object && (value as UnityEngine.Object).IsNull())
                    {
                        value = default;
                    }
                    _dataCurrent = value;
                    // Moves the Changed subscription from the old value to the new one, so only
                    // the current value can trigger SetChanged.
                    IsBound = value != null;
                    if(_dataCurrent is IDependencyObject)
                    {
                        (_dataCurrent as IDependencyObject).Changed += delegate_OnDataCalledSetChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Returns DataPrevious only when the static Binding.CheckDataToReturn callback answers
        /// Previous for this binding; with no callback the comparison is false and DataCurrent is
        /// returned.
        /// </summary>
        public virtual TData Data => Binding.CheckDataToReturn?.Invoke(this) == Binding.Data.Previous 
                         ? DataPrevious : DataCurrent;
        public virtual bool IsBound
        {
            get => _isBound; protected set
            {
                // Keeps the state before each write; DataChanges reports it through OnDataChanged.
                wasBound = _isBound;
                _isBound = value;
            }
        }

        /// <summary>
        /// When true, GetData runs only if AreAllDependenciesBound(); otherwise ResetBinding runs
        /// and the result stays default.
        /// </summary>
        protected virtual bool OnlyValidWhenAllDependenciesBound => true;

        bool IBinding.IsChanging => _isChanging;
        protected bool CheckForDataEquality { get; set; }
        bool wasBound;

        public event OnBindingDataChanged OnDataChanged;
        public event OnBindingDataChanged<TData> DataChanged;

        public Binding() : base()
        {
            delegate_deferredUpdateBinding = _deferredUpdateBinding;
            delegate_finishUpdate = _finishUpdate;
            delegate_OnDataCalledSetChanged = OnDataCalledSetChanged;
        }

        protected override IEnumerable AwakeEx()
        {
            // Types assignable to IEnumerable, string included, skip the reference equality test
            // in SetData, so returning the same list instance again still counts as a change.
            CheckForDataEquality = !typeof(IEnumerable).IsAssignableFrom(typeof(TData));
            return base.AwakeEx();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            UpdateBindingImmediate();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            UpdateBindingImmediate();
        }

        protected override void OnDisableEx()
        {
            // Teardown order: finish an open change so SetData below is applied rather than
            // deferred, drop any queued recompute, then clear the data with onDisable so IsBound
            // ends false.
            if (_isChanging)
            {
                _finishUpdate();
            }
            if(_handleUpdateBinding != null)
            {
                DependencySynchronizer.Remove(_handleUpdateBinding);
                _handleUpdateBinding = null;
            }
            SetData(default, true);
            ResetBinding();
            base.OnDisableEx();
        }

        protected virtual void ResetBinding()
        {

        }

        protected virtual TData GetData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns default while inactive or disabled. CheckDataToReturn is cleared during GetData
        /// so bindings read inside it yield their current data, and it is restored in finally even
        /// if GetData throws.
        /// </summary>
        TData _GetData()
        {
            TData data = default;
            if (!gameObject.activeInHierarchy || !enabled) return data;
            var prev = Binding.CheckDataToReturn;
            Binding.CheckDataToReturn = null;
            try
            {
                if (!OnlyValidWhenAllDependenciesBound || AreAllDependenciesBound())
                {
                    data = GetData();
                }
                else
                {
                    ResetBinding();
                }
            }
            finally
            {
                Binding.CheckDataToReturn = prev;
            }

            return data;
        }

        void OnDataCalledSetChanged(IDependencyObject obj)
        {
            SetChanged();
        }

        public void UpdateBinding()
        {
            if (_handleUpdateBinding == null)
            {
                // Second argument is 1 while a change is still open and 0 otherwise; the depths
                // come from this component's hierarchy and dependency position.
                _handleUpdateBinding = DependencySynchronizer.Add(delegate_deferredUpdateBinding, 
                    _isChanging ? 1 : 0,
                    HierarchyDepth, DependencyDepth);
            }
        }

        void _deferredUpdateBinding()
        {
            // The handle is cleared first so the recompute below may queue a new deferred update.
            _handleUpdateBinding = null;
            UpdateBindingImmediate();
        }

        public virtual void UpdateBindingImmediate()
        {
            // An immediate update closes the open change first, so the new value is applied now
            // rather than deferred, and cancels any queued deferred recompute.
            if (_isChanging)
            {
                _finishUpdate();
                if(_handleUpdateBinding != null)
                {
                    DependencySynchronizer.Remove(_handleUpdateBinding);
                    _handleUpdateBinding = null;
                }
            }
            if (this == null) return;
            if (!gameObject.activeInHierarchy || !enabled) return;
            TData value;
            try
            {
                value = _GetData();
            }
            catch(Exception e)
            {
                // A throwing GetData is logged as a warning and the current data is kept
                // unchanged.
                UnityEngine.Debug.LogWarning(e, this);
                return;
            }
            SetData(value);
        }

        void SetData(TData data, bool onDisable = false)
        {
            // Value types: an equal value while bound is no change and raises no events, e.g. true
            // followed by true; on disable IsBound is still cleared.
            if (typeof(TData).IsValueType)
            {
                if (IsBound && Equals(DataCurrent, data))
                {
                    if (onDisable)
                    {
                        IsBound = false;
                    }
                    return;
                }
            }
            else if (DataCurrent == null && data == null 
                || (CheckForDataEquality && Equals(DataCurrent, data)))
            {
                if(DataCurrent is UnityEngine.Object)
                {
                    IsBound = !(DataCurrent as UnityEngine.Object).IsNull();
                }
                else
                {
                    IsBound = DataCurrent != null;
                }
                return;
            }
            

            // The passed value is dropped here; the deferred update calls GetData again and
            // applies that result later.
            if (_isChanging)
            {
                UpdateBinding();
                return;
            }

            // Readers that ask for Previous see the old value until _finishUpdate copies the
            // current value over it.
            DataPrevious = DataCurrent;
            
            // Outside play mode nothing queues _finishUpdate, so the open change is closed by the
            // next UpdateBindingImmediate instead.
            if (UnityEngine.Application.isPlaying)
            {
                DependencySynchronizer.Add(delegate_finishUpdate, 0, int.MaxValue, int.MaxValue);
            }
            _isChanging = true;

            var previousData = DataCurrent;
            DataCurrent = data;

            if (onDisable)
            {
                IsBound = false;
            }

            // Typed and untyped change events fire before SetChanged notifies dependents.
            DataChanges(previousData, data);

            SetChanged();
        }

        void _finishUpdate()
        {
            DataPrevious = DataCurrent;
            _isChanging = false;
        }

        public TResult Get<TResult>(Func<TData, TResult> selector) where TResult : class
        {
            // For value-type TData the null test is always false and the selector always runs.
            if (Data != null)
            {
                return selector(Data);
            }
            else
            {
                return default;
            }
        }

        protected virtual void DataChanges(TData before, TData after)
        {
            DataChanged?.Invoke(before, after);
            OnDataChanged?.Invoke(wasBound);
        }

        protected virtual bool Equals(TData a, TData b)
        {
            return GenericEqualityComparer.Equals(a, b);
        }
    }
}
