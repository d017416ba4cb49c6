/*
 * Stack-style store of reusable objects: Take returns the most recently added one, and null
 * entries are never stored.
 */
using System.Collections.Generic;

namespace TelroDex
{
    public class Pool<T> where T : class
    {
        private readonly List<T> pool = new List<T>();
        public bool HasInstances => pool.Count != 0;

        public T Take()
        {
            // An empty pool makes the index -1 and throws, so callers check HasInstances first, as
            // Factory.Create does.
            T instance = pool[pool.Count - 1];
            pool.RemoveAt(pool.Count - 1);
            return instance;
        }

        public void Add(T instance)
        {
            if (instance == null)
            {
                return;
            }
            pool.Add(instance);
        }

        /// <summary>
        /// Copies the elements and leaves the source list as it is, so callers clear it themselves.
        /// </summary>
        public void Add(List<T> instances)
        {
            foreach (T instance in instances)
            {
                if (instance == null)
                {
                    continue;
                }
                pool.Add(instance);
            }
        }
    }
}
