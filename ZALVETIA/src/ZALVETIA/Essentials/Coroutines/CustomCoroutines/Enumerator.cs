using System.Collections;
using System.Collections.Generic;

namespace ZALVETIA.Essentials.Coroutines.CustomCoroutines
{
    public static class Enumerator
    {
        // custom coroutines support doing DoNothing statements which will not cause a frame delay in unity coroutines
        // just quit recursion so we can go back along the call stack instead of recursing further with DoNothing

        public static readonly IEnumerable    Enumerable_DoNothing = new object[0];
        /// <summary>
        /// These shared empty sequences act as markers: Recursive skips them by reference without
        /// descending or yielding, so they cost no frame.
        /// </summary>
        public static readonly IEnumerator    Enumerator_DoNothing = Enumerable_DoNothing.GetEnumerator();

        /* Recursive IEnumerator flattening
         * Given a root IEnumerator the stack is entered in depth-first fashion so that only non-enumerator objects are returned to the iterator's user. Other IEnumerators will not be exposed to the outside world. */

        public static IEnumerator Recursive(IEnumerator enumerator)
        {
            // Create a stack to track which enumerator we're currently in
            var _RecursiveStack = new Stack<IEnumerator>();

            // Depth-first walk that keeps an explicit stack of the enumerators it has suspended,
            // so deep nesting does not grow the call stack.
            while (true)
            {
                // Move to the next value
                if (enumerator.MoveNext())
                {
                    // Get the next value
                    var obj = enumerator.Current;

                    // Skip quick
                    if (ReferenceEquals(obj, Enumerable_DoNothing) || ReferenceEquals(obj, Enumerator_DoNothing))
                    {
                        // Only these exact instances are skipped; any other empty sequence is
                        // entered and left, which also yields nothing.
                        continue;
                    }

                    // Massage Enumerables into Enumerators, dereference Enumerators further

                    if (obj is IEnumerable enumerable)
                    {
                        // This runs before the IEnumerator check, so a ReuseableEnumerable (both
                        // interfaces) resolves to itself.
                        obj = enumerable.GetEnumerator();
                    }

                    if (obj is IEnumerator innerEnumerator)
                    {
                        // Found a new value, save the old one and start using this one
                        _RecursiveStack.Push(enumerator);
                        enumerator = innerEnumerator;
                    }
                    else
                    {
                        // Not an enumerator; return it 
                        yield return obj;
                    }
                }
                else
                {
                    // An exhausted ReuseableEnumerable is cleared and returned to the pool here,
                    // so callers must not keep using it after it has been yielded.
                    if (enumerator is ReuseableEnumerable)
                    {
                        enumerator.Reset();
                    }

                    // No more in this enumerator, try resuming the last one and if there is none left we are done
                    if (_RecursiveStack.Count > 0)
                    {
                        enumerator = _RecursiveStack.Pop();
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pooled list that is its own enumerator. Fill it with Add, then yield it once; enumerating
    /// it to the end sends it back to the shared pool.
    /// </summary>
    public class ReuseableEnumerable : IEnumerable, IEnumerator
    {
        public static ReuseableEnumerable GetInstance()
        {
            if (_Cache.Count > 0)
            {
                return _Cache.Pop();
            }
            else
            {
                return new ReuseableEnumerable();
            }
        }

        private List<object> _list = new List<object>(10);
        private int _index = -1;
        /// <summary>
        /// A static pool with no locking, so it is meant for use from one thread.
        /// </summary>
        private static readonly Stack<ReuseableEnumerable> _Cache = new Stack<ReuseableEnumerable>();

        public ReuseableEnumerable() { }

        public int Count => _list.Count;

        public void Add(object obj)
        {
            // Adding is refused once MoveNext has run and allowed again only after Reset.
            if (_index != -1)
            {
                throw new System.InvalidOperationException("Already started to enumerate.");
            }

            _list.Add(obj);
        }

        IEnumerator IEnumerable.GetEnumerator() => this;

        object IEnumerator.Current
        {
            get
            {
                if (_index < 0 || _index >= _list.Count)
                {
                    throw new System.InvalidOperationException();
                }

                return _list[_index];
            }
        }

        bool IEnumerator.MoveNext()
        {
            ++_index;
            if (_index < _list.Count)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reset both clears the list and pushes it into the pool; calling it twice puts the same
        /// instance in the pool twice.
        /// </summary>
        public void Reset()
        {
            _list.Clear();
            _index = -1;
            _Cache.Push(this);
        }
    }
}
