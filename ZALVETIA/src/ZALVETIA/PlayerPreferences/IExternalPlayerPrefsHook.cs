namespace ZALVETIA.PlayerPreferences
{
	/// <summary>
	/// An outside store (e.g. a platform's save system) that takes the place of PlayerPrefs for
	/// every preference of type T.
	/// </summary>
	public interface IExternalPlayerPrefsHook<T>
	{
		/// <summary>
		/// False while the store is still loading.
		/// </summary>
		bool Ready { get; }
		bool GetValue(string key, out T value);
		void SetValue(string key, T value);
		bool HasKey(string key);
	}
}
