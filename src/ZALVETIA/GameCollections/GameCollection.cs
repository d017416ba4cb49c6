/*
 * ScriptableObject holding a collection's settings (id, type, threshold direction, border) and its
 * runtime value and started flag. Completion turns these into a number from 0 to 1, which
 * Completed tests against. SetValue stores new state and calls SetChanged, which notifies
 * subscribers. Subscribers are kept as dictionary keys with an enabled flag rather than in a
 * multicast delegate.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

namespace ZALVETIA.GameCollections
{
	public class GameCollection : ScriptableObject, IDependencyObject
	{
		public enum CollectionType { Progress, Threshold }
		public enum ThresholdDirection { Overcome, Undergo }
		public string CollectionId { get { return _collectionId; } }
		public CollectionType Type { get { return _type; } }
		public ThresholdDirection Direction { get { return _direction; } }
		public int Border { get { return _border; } }
		public bool Started { get; private set; }
		public float Completion {
			get {
				// An unstarted collection always reads as 0, whatever its stored value.
				if (!Started) {
					return 0;
				}
				switch (Type) {
					default:
						// With Border 4, a value of 3 gives 0.75 and a value of 6 is clamped to 1.
						return Mathf.Clamp01 (_value / (float)Border);
					case CollectionType.Threshold:
						switch (Direction) {
							case ThresholdDirection.Overcome:
								return _value >= Border ? 1 : 0;
							default:
								return _value <= Border ? 1 : 0;
						}
				}
			}
		}
		/// <summary>
		/// Exact comparison with 1, so a Progress collection counts as completed only once the
		/// value reaches Border.
		/// </summary>
		public bool Completed { get { return Completion == 1; } }
		public int GetValue ()
		{
			return _value;
		}
		public void SetValue (int value, bool started = true)
		{
			// Setting the same state again does not notify subscribers.
			if (Started == started && value == _value) {
				return;
			}
			Started = started;
			_value = value;
			SetChanged ();
		}
		[SerializeField]
		[Tooltip ("CollectionType.Progress: Amount of Steps\nCollectionType.Threshold: Threshold to overcome or undergo")]
		private
		int _border = 1;
		[SerializeField]
		private string _collectionId;
		[SerializeField]
		private CollectionType _type;
		[SerializeField]
		private ThresholdDirection _direction;
		public event System.Action<IDependencyObject> Changed
		{
			add
			{
				// Adding a handler that was removed earlier re-enables its entry. Because the key
				// is unique, a handler is never called twice per change.
				if (_Changed.ContainsKey (value)) {
					_Changed [value] = true;
					return;
				}
				_Changed.Add (value, true);
			}
			remove
			{
				// Removal only clears the flag and the entry stays in the dictionary.
				if (_Changed.ContainsKey (value)) {
					_Changed [value] = false;
				}
			}
		}
		public virtual void SetChanged ()
		{
			// Iterates over a copy of the keys, so handlers may subscribe during notification. New
			// handlers are not called in the current pass.
			using (var i = new List<System.Action<IDependencyObject>> (_Changed.Keys).GetEnumerator ()) {
				while (i.MoveNext ()) {
					// The flag is read at call time, so a handler removed earlier in the same pass
					// is skipped.
					if (_Changed [i.Current]) {
						i.Current (this);
					}
				}
			}
		}
		public int DependencyDepth { get; protected set; }
		private Dictionary<System.Action<IDependencyObject>, bool> _Changed = new Dictionary<System.Action<IDependencyObject>, bool> ();
		private int _value;
	}
}
