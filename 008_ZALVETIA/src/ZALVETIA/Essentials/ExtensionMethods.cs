using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// Wraps a single item into a sequence of one.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Distinct items in the order of their first appearance.
        /// </summary>
        public static IEnumerable<T> OrderedDistinct<T>(this IEnumerable<T> items)
        {
            var seen = new HashSet<T>();
            foreach (var item in items)
            {
                if (seen.Add(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Adds the item unless the collection already contains it; true when it was added.
        /// </summary>
        public static bool AddDistinct<T>(this ICollection<T> collection, T item)
        {
            if (collection.Contains(item))
                return false;
            collection.Add(item);
            return true;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// "true"/"false" in any case, or a number that is not 0.
        /// </summary>
        public static bool ToBool(this string text)
        {
            if (bool.TryParse(text, out bool result))
                return result;
            return int.TryParse(text, out int number) && number != 0;
        }

        public static Vector3 Abs(this Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }
    }
}
