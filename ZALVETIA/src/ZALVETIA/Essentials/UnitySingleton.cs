using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Finds the one live instance of T: the cached one, else one in the loaded scenes (inactive
    /// included), else one made from the prefab Resources/&lt;T's name&gt;.
    /// </summary>
    public static class UnitySingleton<T> where T : MonoBehaviour
    {
        private static T _instance;

        public static T GetSingleton(bool throwException, bool loadResources, bool searchInHierarchy)
        {
            if (_instance != null)
            {
                return _instance;
            }

            if (searchInHierarchy)
            {
                _instance = Object.FindObjectOfType<T>(true);
            }

            if (_instance == null && loadResources)
            {
                T prefab = Resources.Load<T>(typeof(T).Name);
                if (prefab != null)
                {
                    _instance = prefab.gameObject.Instantiate().GetComponent<T>();
                }
            }

            if (_instance == null && throwException)
            {
                throw new InvalidOperationException("No instance of singleton " + typeof(T).Name + " found.");
            }

            return _instance;
        }

        public static void _Destroy()
        {
            _instance = null;
        }
    }
}
