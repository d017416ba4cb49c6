using System;
using System.Collections.Generic;

namespace ZALVETIA.Essentials.Dependency
{
    /// <summary>
    /// This queue supports Add and Dequeue while enumerating.
    /// The added items are sorted in after the current enumeration has ended. Dequeue will consider added items.
    /// </summary>
    public class SimplePriorityQueue<T> where T : IComparable<T>
    {
        readonly LinkedList<T>                          _list = new LinkedList<T>();
        /// <summary>
        /// Detached nodes are pooled and reused by Add, so steady use allocates no new nodes.
        /// </summary>
        readonly List<LinkedListNode<T>>                _nodeCache = new List<LinkedListNode<T>>(512); // this removes all GC alloc (make sure clearing is not done by ending enumerator)

        readonly LinkedList<T>                          _delayedAdded = new LinkedList<T>();
        readonly List<LinkedListNode<T>>                _sortList = new List<LinkedListNode<T>>();

        /// <summary>
        /// New items wait in a separate list and are only sorted in when Dequeue next runs; the
        /// returned node is the handle for Remove.
        /// </summary>
        public object Add(T item)
        {
            LinkedListNode<T> node;
            if (_nodeCache.Count > 0)
            {
                var last = _nodeCache.Count - 1;
                node = _nodeCache[last];
                _nodeCache.RemoveAt(last);
                node.Value = item;
            }
            else
            {
                node = new LinkedListNode<T>(item);
            }
            _delayedAdded.AddLast(node);
            return node;
        }

        /// <summary>
        /// The handle must come from Add; node.List is null once the node has been dequeued or
        /// removed, and such a handle is ignored until Add reuses the pooled node, so callers drop
        /// their handle when its action runs or after Remove.
        /// </summary>
        public void Remove(object handle)
        {
            var node = (LinkedListNode<T>)handle;
            if (node.List == null)
            {
                return;
            }
            node.List.Remove(node);
            _nodeCache.Add(node);
        }

        public bool IsEmpty => _list.Count == 0 && _delayedAdded.Count == 0;

        /// <summary>
        /// Always merges pending items first, so an item added during a drain can come out next if
        /// its priority is high enough.
        /// </summary>
        public T Dequeue()
        {
            MergeAdded();
            if (_list.Count == 0)
            {
                throw new InvalidOperationException();
            }
            var node = _list.First;
            var returnValue = node.Value;
            _list.RemoveFirst();
            node.Value = default(T);
            _nodeCache.Add(node);
            return returnValue;
        }

        private void MergeAdded()
        {
            if (_delayedAdded.Count == 0)
            {
                return;
            }

            while (_delayedAdded.Count > 0)
            {
                _sortList.Add(_delayedAdded.First);
                _delayedAdded.RemoveFirst();
            }

            // unsorted list is sorted here
            _sortList.Sort((a, b) => b.Value.CompareTo(a.Value));

            var currentPriorityNode = _list.Last;
            for (int i = 0; i < _sortList.Count; i++)
            {
                var node = _sortList[i];

                // Moves toward the front past larger values. The result is ascending order, with
                // new items placed after existing equal ones, so ties run in the order they
                // arrived.
                for (; currentPriorityNode != null && currentPriorityNode.Value.CompareTo(node.Value) > 0; currentPriorityNode = currentPriorityNode.Previous) { }
                if (currentPriorityNode == null)
                {
                    _list.AddFirst(node);
                }
                else
                {
                    _list.AddAfter(currentPriorityNode, node);
                }
            }

            _sortList.Clear();
        }
    }
}
