/*
 * Keeps an ordered collection that allows duplicates and reports additions, removals and,
 * optionally, changes of its IDependencyObject elements through the Changed event. Items live in a
 * linked list that holds their order, plus a dictionary from each value to a queue of its list
 * nodes for fast Contains and Remove. Every mutation passes through _ItemAdded or _ItemRemoved,
 * which set the shared changed flag and call SetChanged. SetChanged stays silent while any
 * ChangeHandle or SurpressChangeHandle lock is open, so a batch produces one notification when the
 * last lock is disposed. For Unity serialization the linked list is copied into _data before
 * saving and rebuilt from it after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Unity serializes only _changeOnElementChangeEvents and _data; the linked list and node index
    /// are rebuilt from _data in OnAfterDeserialize.
    /// </summary>
    [Serializable]
	public class DependencyCollection<T> : ICollection<T>, IDependencyObject, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Raised for each non-null item added in play mode outside deserialization, once per
		/// occurrence, before the Changed notification for that add.
		/// </summary>
		public event Action<T> ItemAdded;
		/// <summary>
		/// Raised for every removed occurrence, null included, in play mode outside
		/// deserialization; Clear raises it once per item, ClearWithoutRemovedCallbacks not at all.
		/// </summary>
		public event Action<T> ItemRemoved;

        public DependencyCollection()
        {
            _CreateData();
        }

		/// <summary>
		/// With changeOnElementChangeEvents true, IDependencyObject elements added in play mode
		/// have their own Changed events forwarded as a change of this collection.
		/// </summary>
		public DependencyCollection(bool changeOnElementChangeEvents = false)
		{
            this._changeOnElementChangeEvents = changeOnElementChangeEvents;
            _CreateData();
        }

        public DependencyCollection(DependencyCollection<T> other)
        {
            // Only the element-tracking flag and the items are copied; ItemAdded, ItemRemoved and
            // Changed subscribers stay with other.
            this._changeOnElementChangeEvents = other._changeOnElementChangeEvents;
            _CreateData();

            try
            {
                // Holding lockCount keeps SetChanged from notifying once per copied item.
                lockCount++;

                this.AddRange(other);
            }
            finally
            {
                lockCount--;
            }
        }

        public DependencyCollection(IEnumerable<T> data, bool changeOnElementChangeEvents = false)
        {
            _changeOnElementChangeEvents = changeOnElementChangeEvents;

            _CreateData();

            try
            {
                lockCount++;

                this.AddRange(data);
            }
            finally
            {
                lockCount--;
            }
        }

        /// <summary>
        /// A non-null _data is kept because it is the serialized copy OnAfterDeserialize rebuilds
        /// from; the list and node index always start empty.
        /// </summary>
        private void _CreateData()
        {
            if (this._data == null)
                this._data = new List<T>();

            this._dataInternal = new LinkedList<T>();
            this._dataInternalNodes = new Dictionary<T, Queue<LinkedListNode<T>>>();
        }

        /// <summary>
        /// Empties the list and node index in place without raising events and leaves _data
        /// untouched; it needs the structures _CreateData made.
        /// </summary>
        private void _ClearData()
        {
            if (this._data == null)
                this._data = new List<T>();

            this._dataInternal.Clear();
            this._dataInternalNodes.Clear();
        }

        /// <summary>
        /// Forwards a change of a tracked element. The flag is set unless a suppress lock is open
        /// with no change lock: suppress 1 and change 0 drops the change, while suppress 1 and
        /// change 1 records it for the final Unlock.
        /// </summary>
        private void ItemChanged(IDependencyObject obj)
        {
            if (surpressChangedLockCount == 0 || lockCount != 0)
                changed = true;

            SetChanged();
        }

        /// <summary>
        /// On an empty collection LinkedList.First is null, so reading Value throws
        /// NullReferenceException.
        /// </summary>
        public T First()
        {
            return this._dataInternal.First.Value;
        }

        public void RemoveAll(Predicate<T> predicate, Action<T> removedAction = null)
        {
            // Matches are collected first so the linked list is not modified while being
            // enumerated; each matching occurrence is listed, so duplicates are each removed.
            var removedItems = this._dataInternal.Where(x => predicate(x)).ToList();

            // One change lock around the loop yields a single Changed notification; this needs
            // play mode, because the lock constructor throws in edit mode.
            using (ChangeHandle())
            {
                foreach (var it in removedItems)
                {
                    this.Remove(it);
                    
                    // removedAction runs after ItemRemoved has been raised for that item.
                    if (removedAction != null)
                        removedAction(it);
                }
            }
        }

        /// <summary>
        /// Set when a notification is due and cleared by SetChanged as it notifies.
        /// </summary>
        private bool changed;
        /// <summary>
        /// Count of open ChangeHandle locks; changes made meanwhile are recorded and delivered when
        /// the count returns to zero.
        /// </summary>
        private int lockCount = 0;
        /// <summary>
        /// Count of open SurpressChangeHandle locks; while only these are open, changes are not
        /// recorded at all, so nothing fires on release.
        /// </summary>
        private int surpressChangedLockCount = 0;

        /// <summary>
        /// The returned lock must be disposed to lower the counter, and it can be created only in
        /// play mode.
        /// </summary>
        public DependencyCollectionChangeLock SurpressChangeHandle()
        {
            surpressChangedLockCount++;
            return new DependencyCollectionChangeLock(this, true);
        }

        public DependencyCollectionChangeLock ChangeHandle()
        {
            lockCount++;
            return new DependencyCollectionChangeLock(this, false);
        }

        /// <summary>
        /// Called from the lock's Dispose; SetChanged then fires only if this was the last open
        /// lock of either kind and a change was recorded.
        /// </summary>
        private void Unlock(bool surpressLock)
        {
            if (surpressLock)
                surpressChangedLockCount--;
            else
                lockCount--;

            SetChanged();
        }

        public void Add(T item)
        {
            // Each value maps to a queue of its nodes in insertion order; adding a, b, a gives the
            // list a,b,a and two queued nodes under a.
            Queue<LinkedListNode<T>> nodes;
            if (!_dataInternalNodes.TryGetValue(item, out nodes))
            {
                _dataInternalNodes.Add(item, nodes = new Queue<LinkedListNode<T>>());
            }
            var node = _dataInternal.AddLast(item);
            nodes.Enqueue(node);

            this._ItemAdded(item);
        }

        /// <summary>
        /// Removes the oldest occurrence of an equal value: with the list a,b,a, Remove(a) leaves
        /// b,a. An absent value is ignored silently.
        /// </summary>
        public void Remove(T item)
        {
            Queue<LinkedListNode<T>> nodes;
            if (_dataInternalNodes.TryGetValue(item, out nodes))
            {
                var node = nodes.Dequeue();
                // The key is dropped with its last node, so Contains turns false exactly when no
                // occurrence remains.
                if (nodes.Count == 0)
                {
                    _dataInternalNodes.Remove(item);
                }

                _dataInternal.Remove(node);

                // Called after the index update, so _ItemRemoved unsubscribes from the element
                // only when no other occurrence is left.
                _ItemRemoved(node.Value);
            }
        }

        /// <summary>
        /// Adds item by item, so each raises ItemAdded and may send its own Changed notification
        /// unless a lock is held.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            foreach (var it in collection)
                this.Add(it);
        }

        public void Clear()
        {
            // In play mode the removals share one change lock; in edit mode no lock can be
            // created, and _ItemRemoved does nothing there anyway.
            if (Application.isPlaying)
            {
                using (ChangeHandle())
                {
                    // Removing the head each time raises ItemRemoved once per occurrence, head to
                    // tail.
                    while (_dataInternal.Count > 0)
                    {
                        Remove(this._dataInternal.First());
                    }
                }
            }
            else
            {
                while (_dataInternal.Count > 0)
                {
                    Remove(this._dataInternal.First());
                }
            }
        }

        /// <summary>
        /// Drops every item at once without ItemRemoved or touching element subscriptions, but a
        /// non-empty collection still records a change, delivered as one notification when the lock
        /// closes.
        /// </summary>
        public void ClearWithoutRemovedCallbacks()
        {
            if (Application.isPlaying)
            {
                using (ChangeHandle())
                {
                    if (Count > 0)
                    {
                        if (surpressChangedLockCount == 0 || lockCount != 0)
                            changed = true;
                    }

                    _ClearData();
                }
            }
            else
            {
                _ClearData();
            }
        }

        /// <summary>
        /// A constant-time dictionary lookup using the default equality for T.
        /// </summary>
        public bool Contains(T item)
        {
            return _dataInternalNodes.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this._dataInternal.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Same steps as the public Remove, but reports whether an occurrence was found, as
        /// ICollection&lt;T&gt; requires.
        /// </summary>
        bool ICollection<T>.Remove(T item)
        {
            Queue<LinkedListNode<T>> nodes;
            if (_dataInternalNodes.TryGetValue(item, out nodes))
            {
                var node = nodes.Dequeue();
                if (nodes.Count == 0)
                {
                    _dataInternalNodes.Remove(item);
                }

                _dataInternal.Remove(node);

                _ItemRemoved(node.Value);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns the struct enumerator so foreach on a DependencyCollection&lt;T&gt; variable
        /// avoids boxing; modifying the collection inside that foreach makes the enumerator throw.
        /// </summary>
        public LinkedList<T>.Enumerator GetEnumerator()
        {
            return _dataInternal.GetEnumerator();
        }
        
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _dataInternal.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dataInternal.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this._dataInternal.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public int DependencyDepth { get; protected set; }

		/// <summary>
		/// Subscribers map to an active flag: unsubscribing only sets it false and keeps the key,
		/// and subscribing the same delegate again sets it back to true.
		/// </summary>
		private Dictionary<Action<IDependencyObject>, bool> _Changed = new Dictionary<Action<IDependencyObject>, bool> ();

		public event Action<IDependencyObject> Changed
		{
			add
			{
				if(_Changed.ContainsKey(value))
				{
					_Changed[value] = true;
				}
				else
				{
					_Changed.Add(value, true);
				}
			}

			remove
			{
				if(_Changed.ContainsKey(value))
				{
					_Changed[value] = false;
				}
			}
		}

		/// <summary>
		/// Notifies only when no lock of either kind is open and a change was recorded; the flag is
		/// cleared before handlers run, so a handler that edits the collection triggers a fresh
		/// notification.
		/// </summary>
		public virtual void SetChanged()
		{
            if (lockCount > 0 || surpressChangedLockCount > 0)
                return;

			if(!changed)
				return;

			changed = false;

			// Iterates a snapshot of the keys, so handlers may subscribe or unsubscribe during
			// notification; one deactivated earlier in the same pass is skipped because its flag
			// is read at call time.
			var enumerator = _Changed.Keys.ToList().GetEnumerator();
			while(enumerator.MoveNext())
			{
				if(_Changed[enumerator.Current])
					enumerator.Current(this);
			}
		}

        private void _ItemAdded(T item)
        {
            // During deserialization OnAfterDeserialize sets up element subscriptions itself, and
            // nothing is raised.
            if (IsDeserializing) return;

            // Outside play mode nothing is raised or recorded.
            if (Application.isPlaying)
            {
                if(item != null)
                {
                    if (_changeOnElementChangeEvents)
                    {
                        var depItem = item as IDependencyObject;
                        if (depItem != null)
                        {
                            // Unsubscribing first keeps a single subscription when the same
                            // element is added more than once.
                            depItem.Changed -= ItemChanged;
                            depItem.Changed += ItemChanged;
                        }
                    }
                    
                    if (ItemAdded != null)
                        ItemAdded(item);
                }

                if (surpressChangedLockCount == 0 || lockCount != 0)
                    changed = true;

                SetChanged();
            }
        }

        private void _ItemRemoved(T item)
        {
            if (IsDeserializing) return;

            if (Application.isPlaying)
            {
                // This does not test _changeOnElementChangeEvents, so removing the last occurrence
                // of an IDependencyObject element always unsubscribes from it.
                var depItem = item as IDependencyObject;
                if (depItem != null && !_dataInternalNodes.ContainsKey(item))
                {
                    depItem.Changed -= ItemChanged;
                }

                if (ItemRemoved != null)
                    ItemRemoved(item);

                if (surpressChangedLockCount == 0 || lockCount != 0)
                    changed = true;

                SetChanged();
            }
        }
        
        private bool IsDeserializing
        {
            get;
            set;
        }

        [SerializeField]
        bool _changeOnElementChangeEvents;

        /// <summary>
        /// Serialized copy of the items, refreshed only in OnBeforeSerialize, so between saves it
        /// can differ from the live list.
        /// </summary>
        [SerializeField]
        private List<T> _data;

        public void OnBeforeSerialize()
        {
            _data = _dataInternal.ToList();
        }

        public void OnAfterDeserialize()
        {
            try
            {
                // Rebuilds the live structures from _data with IsDeserializing set, so AddRange
                // raises no events and records no change.
                this._ClearData();

                this.IsDeserializing = true;

                for(int i = 0; i < this._data.Count; i++)
                {
                    // Element subscriptions are set here because _ItemAdded is skipped;
                    // unsubscribing first avoids a second handler on an element already tracked.
                    var depItem = this._data[i] as IDependencyObject;
                    if(depItem != null)
                    {
                        depItem.Changed -= ItemChanged;
                        if (_changeOnElementChangeEvents)
                        {
                            depItem.Changed += ItemChanged;
                        }
                    }
                }

                this.AddRange(this._data);
            }
            finally
            {
                // Reset in finally so an exception during the rebuild does not leave later adds
                // silenced.
                this.IsDeserializing = false;
            }
        }

        /// <summary>
        /// Live items in order; every read and enumeration goes through this list.
        /// </summary>
        private LinkedList<T> _dataInternal;
        /// <summary>
        /// Index from value to its nodes, oldest first; its keys are the distinct values present in
        /// _dataInternal.
        /// </summary>
        private Dictionary<T, Queue<LinkedListNode<T>>> _dataInternalNodes;
        
        /// <summary>
        /// Disposable token from ChangeHandle or SurpressChangeHandle; disposing lowers the counter
        /// that created it.
        /// </summary>
        public struct DependencyCollectionChangeLock : IDisposable
        {
            private readonly DependencyCollection<T> list;
            private bool _isDiposed;
            
            private bool surpressLock;

            public DependencyCollectionChangeLock(DependencyCollection<T> list, bool surpressLock)
            {
                // Clear and ClearWithoutRemovedCallbacks take their edit-mode branch to avoid
                // reaching this throw.
                if (!Application.isPlaying)
                    throw new NotImplementedException("This is not supposed to run in Edit-Mode!");

                this.list = list;
                this.surpressLock = surpressLock;
                this._isDiposed = false;
            }

            public void Dispose()
            {
                // The flag makes a second Dispose of the same value a no-op, so that value does
                // not release its counter twice.
                if (!this._isDiposed)
                {
                    this._isDiposed = true;
                    list.Unlock(surpressLock);
                }
            }
        }
    }
}
