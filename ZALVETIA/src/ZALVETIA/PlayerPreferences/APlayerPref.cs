/*
 * Typed wrapper around one preference key that reads and writes through an external hook when one
 * is set for T, and otherwise through PlayerPrefs via the subclass's _Value. Reading a missing key
 * stores the default and returns it, and every write raises Changed.
 */
using UnityEngine;
using System;

namespace ZALVETIA.PlayerPreferences
{

	public abstract class APlayerPref<T>
	{
		/// <summary>
		/// Static per type argument, so one hook serves all preferences of that T; with no hook,
		/// Ready is always true.
		/// </summary>
		public static IExternalPlayerPrefsHook<T> hook;
		public static bool Ready { get { return hook == null || hook.Ready; } }

		public event System.Action<T> Changed;

		protected string Key { get; private set; }
		T DefaultValue { get; set; }
		public T Value
		{ 
			get
			{ 
				if (hook != null) 
				{ 
					T value;
					if(hook.GetValue(Key, out value))
					{ 
						return value; 
					}
					// A value the hook lacks is written back through the setter, so reading it
					// also raises Changed.
					Value = DefaultValue; 
					return DefaultValue; 
				}
				// Each PlayerPrefs write is followed by Save so the value is written to disk at
				// once.
				if (!PlayerPrefs.HasKey (Key)) { _Value = DefaultValue; PlayerPrefs.Save (); }
				return _Value;
			}
			set 
			{
				if (hook != null) { hook.SetValue(Key, value); }
				else { _Value = value; PlayerPrefs.Save(); }
				Changed?.Invoke(value);
			}
		}
		protected abstract T _Value { get; set; }

		public bool HasKey 
		{ 
			get { if (hook != null) { return hook.HasKey(Key); } return PlayerPrefs.HasKey(Key); }
		}

		public APlayerPref(string key, T initial = default(T))
		{
			Key = key;
			DefaultValue = initial;
		}
	}
}
