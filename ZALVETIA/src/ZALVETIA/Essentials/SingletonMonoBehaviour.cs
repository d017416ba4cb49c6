using UnityEngine;

namespace ZALVETIA.Essentials
{
    /// <summary>
    /// Base of a MonoBehaviour of which one instance lives at a time. Instance finds it on demand
    /// in the loaded scenes (or makes it from the prefab Resources/&lt;T's name&gt;) and throws if
    /// there is none; DoesInstanceExist only looks.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance => UnitySingleton<T>.GetSingleton(true, true, true);

        public static bool DoesInstanceExist() => UnitySingleton<T>.GetSingleton(false, false, true) != null;

        /// <summary>
        /// A second live instance is reported, and the first one stays the singleton.
        /// </summary>
        protected virtual void Awake()
        {
            T found = UnitySingleton<T>.GetSingleton(false, false, true);
            if (found != null && found != this)
            {
                Debug.LogWarning("More than one instance of singleton " + typeof(T).Name + " found.", this);
            }
        }
    }
}
