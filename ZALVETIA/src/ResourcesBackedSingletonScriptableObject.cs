/*
 * Lazily provides a single instance of T, loaded from Resources on first access or again once the
 * cached one is destroyed. If no asset is found, it logs a warning and creates a fresh in-memory
 * instance.
 */
using System.Linq;
using UnityEngine;


public abstract class ResourcesBackedSingletonScriptableObject<T> : ScriptableObject where T : ScriptableObject
{
	private static T _instance;

	public static T Instance
    {
        get
        {
            // Unity's null overload treats a destroyed instance as null, so it is
            // reloaded.
            if (_instance == null)
            {
                _instance = FindResourceInstance();
            }
            return _instance;
        }
    }

	private static T FindResourceInstance()
	{
		// An empty path searches all Resources folders, and when several assets of T exist, the
		// first one returned wins.
		var found = Resources.LoadAll<T>("").FirstOrDefault();

		if (found == null && found == null)
		{
			CSDebug.LogWarning($"Failed to load ResourceInstance of type {typeof(T).Name}. Creating default instance.");
			found = CreateInstance<T>();
		}

		return found;
	}
}
