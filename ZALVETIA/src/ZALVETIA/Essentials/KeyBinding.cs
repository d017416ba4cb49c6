/*
 * Derives bound data from a key, calling the keyed lookup only when the key changes and otherwise
 * returning the current data; subclasses supply GetKey and GetData(key).
 */
using System;

namespace ZALVETIA.Essentials
{
    public class KeyBinding<TKey, TData> : Binding<TData>
    {
		private bool _isKeyCached;
		private TKey _cachedKey;

		protected override TData GetData()
		{
			var key = GetKey();

			// The first call, or any call whose key differs from the cached one, recomputes; a
			// null key yields default(TData) and is still cached.
			if (!_isKeyCached || !Equals(key, _cachedKey))
			{
				_isKeyCached = true;
				_cachedKey = key;

				if (key == null)
					return default(TData);

				return GetData(key);
			}

            return DataCurrent;
        }

		protected virtual TKey GetKey()
		{
			throw new NotImplementedException();
		}

		protected virtual TData GetData(TKey key)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clearing the cache forces the next GetData to recompute even for the same key.
		/// </summary>
		protected override void ResetBinding()
		{
			_cachedKey = default(TKey);
			_isKeyCached = false;

			base.ResetBinding();
		}
	}
}
