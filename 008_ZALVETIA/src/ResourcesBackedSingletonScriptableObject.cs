using System.Linq;
using UnityEngine;


public abstract class ResourcesBackedSingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	private static T _instance;

	public static T Instance
    {
        get
        {
            // ReferenceEquals ignores Unity's null overload, so a destroyed instance is kept
            // rather than reloaded.
            if (ReferenceEquals(_instance, null))
            {
                _instance = FindResourceInstance();
            }
            return _instance;
        }
    }

	private static T FindResourceInstance()
	{
		var found = Resources.LoadAll<T>("").FirstOrDefault();

		if (found == null && found == null)
		{
			CSDebug.LogWarning($"Failed to load ResourceInstance of type {typeof(T).Name}. Creating default instance.");
			// This fallback exists only in memory but is cached like a loaded asset.
			found = CreateInstance<T>();
		}

		return found;
	}
}
