/*
 * A RootBinding that falls back to the serialized defaultValue until Set, SetImmediate or SetData
 * is called. RebindType chooses whether _data is reset to the default on enable. Reading Data or
 * IsBound on an unbound instance forces a recompute when it is enabled and active but
 * isActiveAndEnabled is still false. The updating flag keeps that forced recompute from
 * re-entering. While the coroutine YieldState is Yielding, Data returns defaultValue.
 */
using ZALVETIA.Essentials.Coroutines;
using CustomCoroutines = ZALVETIA.Essentials.Coroutines.CustomCoroutines;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public abstract class DefaultValueRootBinding<TData> : RootBinding<TData>
    {
        [SerializeField] protected TData defaultValue;
        [SerializeField] RebindType setDefaultOnEnable;
        /// <summary>
        /// Once any setter has run, GetData stops overwriting _data with defaultValue; OnDestroyEx
        /// resets this together with _data.
        /// </summary>
        bool setCalled = false;
        /// <summary>
        /// Re-entry guard, because the forced update may read IsBound or Data again.
        /// </summary>
        bool updating = false;
        public enum RebindType
        {
            Never,
            WhenNothingBound,
            WhenDefaultValueNotNull,
            Always,
        }
        public TData DefaultValue => defaultValue;

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            setCalled = false;
            _data = default;
        }

        protected override void OnEnableEx()
        {
            switch (setDefaultOnEnable)
            {
                case RebindType.WhenNothingBound:
                    // For value-type TData, _data == null is always false, so this case never
                    // assigns the default.
                    if (_data == null)
                    {
                        _data = defaultValue;
                    }
                    break;
                case RebindType.WhenDefaultValueNotNull:
                    if (defaultValue != null)
                    {
                        _data = defaultValue;
                    }
                    break;
                case RebindType.Always:
                    _data = defaultValue;
                    break;
                default:
                case RebindType.Never:
                    break;
            }
            base.OnEnableEx();
        }

        public override bool IsBound
        {
            get
            {
                // Forces a recompute only when unbound and not yielding, and only while
                // isActiveAndEnabled is still false although enabled and activeInHierarchy are
                // both true.
                if (!this.IsNull() && !base.IsBound && !updating && YieldState != CustomCoroutines.YieldState.Yielding)
                {
                    if (!isActiveAndEnabled && enabled && gameObject.activeInHierarchy)
                    {
                        updating = true;
                        try
                        {
                            UpdateBindingImmediate();
                        }
                        finally
                        {
                            updating = false;
                        }
                    }
                }
                return base.IsBound;
            }
        }

        public override TData Data
        {
            get
            {
                if (!this.IsNull())
                {
                    if (YieldState == CustomCoroutines.YieldState.Yielding)
                    {
                        // While yielding, callers get defaultValue whatever is bound.
                        return defaultValue;
                    }
                    if (!base.IsBound && !updating && !isActiveAndEnabled && enabled && gameObject.activeInHierarchy)
                    {
                        updating = true;
                        try
                        {
                            UpdateBindingImmediate();
                        }
                        finally
                        {
                            updating = false;
                        }
                    }
                }
                return base.Data;
            }
        }

        protected override TData GetData()
        {
            // Until a setter is called, every recompute resets _data to the current defaultValue,
            // so edits to defaultValue show up on the next update.
            if (!setCalled)
            {
                _data = defaultValue;
            }
            return base.GetData();
        }
        public override void Set(TData data)
        {
            setCalled = true;
            base.Set(data);
        }

        public override void SetImmediate(TData data)
        {
            setCalled = true;
            base.SetImmediate(data);
        }

        public override void SetData(object data)
        {
            setCalled = true;
            base.SetData(data);
        }
    }
}
