/*
 * Per-instance form of Registry: each component owns its own DependencyCollection and forwards its
 * added, removed and changed notifications to instance events. A collection change also calls
 * SetChanged, so the component itself signals its dependents. Handlers are attached in Awake and
 * detached in OnDestroyEx, so changes made before Awake are not forwarded.
 */
using System;

namespace ZALVETIA.Essentials
{
    public abstract class RegistryComponent<T> : InitializationBehaviour
    {
        public readonly DependencyCollection<T> Elements = new DependencyCollection<T>(true);

        public event Action<T> ElementAdded;
        public event Action<T> ElementRemoved;
        public event Action ElementsChanged;

        protected override void Awake()
        {
            base.Awake();
            Elements.ItemAdded += Elements_ItemAdded;
            Elements.ItemRemoved += Elements_ItemRemoved;
            Elements.Changed += Elements_Changed;
        }
        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            Elements.ItemAdded -= Elements_ItemAdded;
            Elements.ItemRemoved -= Elements_ItemRemoved;
            Elements.Changed -= Elements_Changed;
        }

        public void AddDistinct(T t)
        {
            Elements.AddDistinct(t);
        }

        public void Remove(T t)
        {
            Elements.Remove(t);
        }

        void Elements_ItemAdded(T t)
        {
            ElementAdded?.Invoke(t);
        }

        void Elements_ItemRemoved(T t)
        {
            ElementRemoved?.Invoke(t);
        }

        void Elements_Changed(IDependencyObject _)
        {
            ElementsChanged?.Invoke();
            // Subscribers of ElementsChanged run before the component reports its own change.
            SetChanged();
        }
    }
}
