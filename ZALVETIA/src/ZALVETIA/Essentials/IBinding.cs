/*
 * Delegates and interfaces for bindings. IBinding exposes bound and changing state plus an untyped
 * change event, and IBinding<TData> adds typed data, its previous value and a typed change event.
 * The extension methods read through a selector only when the binding is bound.
 */
using System;

namespace ZALVETIA.Essentials
{
    public delegate void OnBindingDataChanged(bool wasBound);
    public delegate void OnBindingDataChanged<in TData>(TData before, TData current);
    public interface IBinding : IDependencyObject
    {
        event OnBindingDataChanged OnDataChanged;
        bool IsBound { get; }
        bool IsChanging { get; }
    }
    public interface IBinding<out TData> : IBinding
    {
        event OnBindingDataChanged<TData> DataChanged;
        TData DataPrevious { get; }
        TData Data { get; }
    }

    public static class IBindingExtensions
    {
        public static TResult Get<T, TResult>(this IBinding<T> binding, Func<T, TResult> selector) where T : class
        {
            // Falls back to default(TResult) when the binding is unbound.
            return binding.Get(selector, default);
        }

        public static TResult Get<T, TResult>(this IBinding<T> binding, Func<T, TResult> selector, TResult defaultValue) where T : class
        {
            // The test is IsBound, not Data being null: unbound returns the fallback without
            // calling the selector.
            if (binding.IsBound)
            {
                return selector(binding.Data);
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
