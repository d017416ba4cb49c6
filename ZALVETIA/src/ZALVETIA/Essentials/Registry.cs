/*
 * Static registry with one DependencyCollection per closed type T, since a generic class keeps
 * separate static fields for each type argument. The static constructor wires the collection's
 * added, removed and changed notifications to static events, so subscribers of Registry<Foo> hear
 * only Foo changes.
 */
using System;

namespace ZALVETIA.Essentials
{
    public static class Registry<T> 
    {
        public static readonly DependencyCollection<T> Elements;

        public static event Action<T> ElementAdded;
        public static event Action<T> ElementRemoved;
        public static event Action ElementsChanged;

        static Registry()
        {
            Elements = new DependencyCollection<T>();
            Elements.ItemAdded += Elements_ItemAdded;
            Elements.ItemRemoved += Elements_ItemRemoved;
            Elements.Changed += Elements_Changed;
        }

        public static void AddDistinct(T t)
        {
            Elements.AddDistinct(t);
        }

        public static void Remove(T t)
        {
            Elements.Remove(t);
        }

        static void Elements_ItemAdded(T t)
        {
            ElementAdded?.Invoke(t);
        }

        static void Elements_ItemRemoved(T t)
        {
            ElementRemoved?.Invoke(t);
        }

        /// <summary>
        /// The collection argument is dropped; subscribers only learn that something changed.
        /// </summary>
        static void Elements_Changed(IDependencyObject _)
        {
            ElementsChanged?.Invoke();
        }
    }
}
