using System;
using System.Collections.Generic;

namespace ZALVETIA
{
    /// <summary>
    /// Recycles instances of T. The pool starts with capacity objects; when it is empty it makes new
    /// ones, and on return it keeps at most capacity + maxOverdraft of them.
    /// initialize runs on every checkout and deInitialize on every return.
    /// </summary>
    public class GenericObjectPool<T> where T : new()
    {
        private readonly Stack<T> _pool;
        private readonly int _maxPooled;
        private readonly Action<T> _initialize;
        private readonly Action<T> _deInitialize;

        public GenericObjectPool(int capacity, int maxOverdraft = 0, Action<T> initialize = null, Action<T> deInitialize = null)
        {
            _pool = new Stack<T>(capacity);
            for (int i = 0; i < capacity; i++)
            {
                _pool.Push(new T());
            }
            _maxPooled = capacity + maxOverdraft;
            _initialize = initialize;
            _deInitialize = deInitialize;
        }

        public void GetObject(out T obj)
        {
            obj = _pool.Count > 0 ? _pool.Pop() : new T();
            _initialize?.Invoke(obj);
        }

        /// <summary>
        /// Same as the out overload for callers that pass ref; the unused flag only tells the two
        /// signatures apart.
        /// </summary>
        public void GetObject(ref T obj, bool _ = false)
        {
            GetObject(out obj);
        }

        public void ReturnObject(T obj)
        {
            _deInitialize?.Invoke(obj);
            if (_pool.Count < _maxPooled)
            {
                _pool.Push(obj);
            }
        }
    }
}
