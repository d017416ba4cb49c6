/*
 * Provides a Changed event whose subscribers are kept in a dictionary with an active flag, and
 * SetChanged, which calls each active subscriber at once, with no batching or changed flag.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ZALVETIA.Essentials
{
	public class DependencyObject : IDependencyObject
	{
		private Dictionary<Action<IDependencyObject>, bool> _Changed = new Dictionary<Action<IDependencyObject>, bool>();

		public event Action<IDependencyObject> Changed
		{
			add
			{
                // The dictionary is recreated if null, and a remove against a null dictionary is
                // ignored.
                if (_Changed == null)
                    _Changed = new Dictionary<Action<IDependencyObject>, bool>();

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
                if (_Changed == null)
                    return;

				if(_Changed.ContainsKey(value))
				{
					_Changed[value] = false;
				}
			}
		}

		public virtual void SetChanged()
		{
            if (_Changed == null)
                return;

			// Iterates a copy of the keys so handlers may subscribe or unsubscribe while being
			// notified; a handler added during the pass is first called on the next SetChanged.
			var enumerator = new List<Action<IDependencyObject>>(_Changed.Keys).GetEnumerator();
			while(enumerator.MoveNext())
			{
				if(_Changed[enumerator.Current])
					enumerator.Current(this);
			}
		}

        public int DependencyDepth { get; protected set; }
	}
}
