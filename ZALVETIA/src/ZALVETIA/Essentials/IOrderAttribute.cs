/*
 * Sorts the invocation lists of multicast delegates by integer order values. IOrderAttribute tags
 * a method with an order; ACachedDelegateComparer looks each method's order up once and caches it,
 * and its subclasses read it from IOrderAttribute on the method or DefaultExecutionOrder on the
 * declaring class, using 0 when absent. OrderDelegate reads the delegate's private invocation
 * array through reflection and sorts it in place, so the delegate then runs its targets in
 * ascending order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [AttributeUsage(AttributeTargets.Method)]
    public class IOrderAttribute : Attribute
    {
        /// <summary>
        /// Lower values sort earlier; the default 0 equals the value used for untagged methods.
        /// </summary>
        public int Order { get; private set; }

        public IOrderAttribute(int order = 0)
        {
            Order = order;
        }
    }

    /// <summary>
    /// Orders delegates by an integer cached per method handle. Each comparer keeps its own cache,
    /// so the first value it computed for a method is the one it uses.
    /// </summary>
    public abstract class ACachedDelegateComparer : IComparer<Delegate>
    {
        /// <summary>
        /// Keyed by the method handle's pointer value, so delegates that point at one method on
        /// different targets share a single entry.
        /// </summary>
        protected SortedDictionary<long, int> MethodOrderCache = new SortedDictionary<long, int>();

        protected abstract int GetOrder(Delegate r1, MethodInfo m1);

        public int Compare(Delegate r1, Delegate r2)
        {
            var d1 = r1.Method;
            var d2 = r2.Method;

            var h1 = d1.MethodHandle;
            var h2 = d2.MethodHandle;

            // On a miss GetOrder runs and its result is stored, so each method's order is computed
            // once per comparer instance.
            bool d1Exists = MethodOrderCache.TryGetValue(h1.Value.ToInt64(), out int i1);
            if (d1Exists == false)
            {
                i1 = GetOrder(r1, d1);
                MethodOrderCache.Add(h1.Value.ToInt64(), i1);
            }

            bool d2Exists = MethodOrderCache.TryGetValue(h2.Value.ToInt64(), out int i2);
            if (d2Exists == false)
            {
                i2 = GetOrder(r2, d2);
                MethodOrderCache.Add(h2.Value.ToInt64(), i2);
            }

            // Example: orders -99999 and 0 give -1, so the first delegate sorts ahead of the
            // second.
            return i1.CompareTo(i2);
        }
    }
    
    public class IOrderAttributeDelegateComparer : ACachedDelegateComparer
    {
        private static readonly Type T = typeof(IOrderAttribute);

        protected override int GetOrder(Delegate r, MethodInfo m)
        {
            if (Attribute.IsDefined(m, T))
            {
                return ((IOrderAttribute)Attribute.GetCustomAttribute(m, T)).Order;
            }
            else
            {
                return 0;
            }
        }
    }
    
    public class ClassExecutionOrderDelegateComparer : ACachedDelegateComparer
    {
        private static readonly Type T = typeof(DefaultExecutionOrder);

        protected override int GetOrder(Delegate r, MethodInfo m)
        {
            if (Attribute.IsDefined(m.DeclaringType, T))
            {
                // The attribute is read from the declaring type, so every method of a class gets
                // that class's order.
                return ((DefaultExecutionOrder)Attribute.GetCustomAttribute(m.DeclaringType, T)).order;
            }
            else
            {
                return 0;
            }
        }
    }

    public static class DelegateExtensions
    {
        /// <summary>
        /// Shared default comparer; its cache is static and outlives any single sort.
        /// </summary>
        private static readonly IOrderAttributeDelegateComparer DelegateComparer = new IOrderAttributeDelegateComparer();
        
        /// <summary>
        /// Reads the private MulticastDelegate field holding the invocation list through reflection
        /// (on .NET an object[] that may have spare slots past the delegate's own count).
        /// </summary>
        private static readonly System.Reflection.FieldInfo delegateField = ReflectionExtensions.GetField(typeof(System.MulticastDelegate), "_invocationList", false).field;

        public static void OrderDelegate(this Delegate del, IComparer<Delegate> comparer = null)
        {
            if (del == null)
            {
                return;
            }

            var delegates = delegateField.GetValue(del) as object[];
            // Delegates with no stored list or a single entry need no sorting.
            if (delegates != null && delegates.Length > 1)
            {
                IComparer<Delegate> delegateComparer = comparer ?? DelegateComparer;
                // Sorting happens in place, so the delegate itself changes its call order;
                // Array.Sort is not stable, so entries with equal order may swap.
                Array.Sort(delegates, 0, del.GetInvocationList().Length, Comparer<object>.Create((a, b) => delegateComparer.Compare((Delegate)a, (Delegate)b)));
            }
        }
        
        /// <summary>
        /// Invokes the delegate directly if it is an Action, which avoids the slower dynamic invocation.
        /// </summary>
        public static void InvokeProfiled(this Delegate del)
        {
            if (del is Action action)
            {
                action();
            }
            else
            {
                del.DynamicInvoke();
            }
        }
    }
}
