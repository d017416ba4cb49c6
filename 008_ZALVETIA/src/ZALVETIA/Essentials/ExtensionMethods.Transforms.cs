using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVETIA.Essentials
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// Activates or deactivates every root object of the scene.
        /// </summary>
        public static void SetActive(this Scene scene, bool active)
        {
            if (!scene.IsValid() || !scene.isLoaded)
            {
                return;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                root.SetActive(active);
            }
        }

        /// <summary>
        /// Destroys every child GameObject at the end of the frame.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Local position and rotation to identity, local scale to one.
        /// </summary>
        public static void Reset(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Every transform below this one (depth first) with the given name.
        /// </summary>
        public static IEnumerable<Transform> FindAll(this Transform transform, string name, bool includeInactive)
        {
            foreach (Transform child in transform.GetComponentsInChildren<Transform>(includeInactive))
            {
                if (child != transform && child.name == name)
                {
                    yield return child;
                }
            }
        }
    }
}
