using System.Linq;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static class ComponentExtensions
    {

        /// <summary>
        /// Gets a component on the GameObject of the specified UnityEngine.Transform, adding one if none exists.
        /// </summary>
        /// <typeparam name="T">The type of component to get.</typeparam>
        /// <param name="t">A UnityEngine.Transform representing the GameObject to get the component from.</param>
        /// <returns>The existing or newly added component of the specified type</returns>
        public static T GetOrAddComponent<T>(this UnityEngine.Transform t) where T : UnityEngine.Component
        {
            // t must not be null; the same holds for the Component overload below.
            return GetOrAddComponent<T>(t.gameObject);
        }

        /// <summary>
        /// Gets a component on the GameObject of the specified UnityEngine.Component, adding one if none exists.
        /// </summary>
        /// <typeparam name="T">The type of component to get.</typeparam>
        /// <param name="t">A UnityEngine.Component representing the GameObject to get the component from.</param>
        /// <returns>The existing or newly added component of the specified type</returns>
        public static T GetOrAddComponent<T>(this UnityEngine.Component t) where T : UnityEngine.Component
        {
            return GetOrAddComponent<T>(t.gameObject);
        }

        /// <summary>
        /// Gets a component on the specified UnityEngine.GameObject, adding one if none exists.
        /// </summary>
        /// <typeparam name="T">The type of component to get.</typeparam>
        /// <param name="go">A UnityEngine.GameObject to get the component from.</param>
        /// <returns>The existing or newly added component of the specified type</returns>
        public static T GetOrAddComponent<T>(this UnityEngine.GameObject go) where T : UnityEngine.Component
        {

            // A component that is found but reports IsNull is treated as missing, so a new one is
            // added.
            if (!go.TryGetComponent<T>(out var comp) || comp.IsNull())
                return go.AddComponent<T>();
            return comp;
        }
    }
}
