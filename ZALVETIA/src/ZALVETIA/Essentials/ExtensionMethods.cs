using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
    public static class ExtensionMethods
    {
        private static readonly Vector3[] CornersHelper = new Vector3[4];

        /// <summary>
        /// Wraps a single item into a sequence of one.
        /// </summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Distinct items in the order of their first appearance.
        /// </summary>
        public static IEnumerable<T> OrderedDistinct<T>(this IEnumerable<T> items)
        {
            var seen = new HashSet<T>();
            foreach (var item in items)
            {
                if (seen.Add(item))
                    yield return item;
            }
        }

        /// <summary>
        /// Adds the item unless the collection already contains it; true when it was added.
        /// </summary>
        public static bool AddDistinct<T>(this ICollection<T> collection, T item)
        {
            if (collection.Contains(item))
                return false;
            collection.Add(item);
            return true;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// "true"/"false" in any case, or a number that is not 0.
        /// </summary>
        public static bool ToBool(this string text)
        {
            if (bool.TryParse(text, out bool result))
                return result;
            return int.TryParse(text, out int number) && number != 0;
        }

        public static Vector3 Abs(this Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        /// <summary>
        /// Destroys every child GameObject at once, last child first.
        /// </summary>
        public static void DestroyChildrenImmediate(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.DestroyImmediate(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Sorts in place; elements that compare equal keep their order.
        /// </summary>
        public static void StableBubbleSort<T>(this List<T> list, Comparison<T> comparison)
        {
            for (int end = list.Count - 1; end > 0; end--)
            {
                bool swapped = false;
                for (int i = 0; i < end; i++)
                {
                    if (comparison(list[i], list[i + 1]) > 0)
                    {
                        T item = list[i];
                        list[i] = list[i + 1];
                        list[i + 1] = item;
                        swapped = true;
                    }
                }
                if (!swapped)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Index of the first element matching the predicate, or -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (T item in items)
            {
                if (predicate(item))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Centres the image in its parent at the largest size that keeps the texture's aspect
        /// ratio.
        /// </summary>
        public static void SizeToParent(this RawImage image)
        {
            var parent = image.transform.parent as RectTransform;
            if (image.texture == null || parent == null)
            {
                return;
            }

            float width = parent.rect.width;
            float height = parent.rect.height;
            float aspect = (float)image.texture.width / image.texture.height;
            if (width / height > aspect)
            {
                width = height * aspect;
            }
            else
            {
                height = width / aspect;
            }

            RectTransform rectTransform = image.rectTransform;
            rectTransform.anchorMin = rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.sizeDelta = new Vector2(width, height);
        }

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
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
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

        /// <summary>
        /// The rect spanned by the world corners; for overlay canvases these are screen pixels.
        /// </summary>
        public static Rect RectTransformToWorldSpace(this RectTransform rectTransform)
        {
            rectTransform.GetWorldCorners(CornersHelper);
            return Rect.MinMaxRect(CornersHelper[0].x, CornersHelper[0].y, CornersHelper[2].x, CornersHelper[2].y);
        }

        /// <summary>
        /// The rect in screen pixels, projected through the canvas camera unless the canvas is an
        /// overlay.
        /// </summary>
        public static Rect ToScreenSpaceRect(this RectTransform rectTransform)
        {
            Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
            Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            rectTransform.GetWorldCorners(CornersHelper);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, CornersHelper[0]);
            Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, CornersHelper[2]);
            return Rect.MinMaxRect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Max(min.x, max.x), Mathf.Max(min.y, max.y));
        }

        public static Vector2 Abs(this Vector2 v)
        {
            return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }

        public static bool ContainsLayer(this LayerMask layerMask, int layer)
        {
            return (layerMask.value & (1 << layer)) != 0;
        }

        /// <summary>
        /// Finds a child by name or path like Transform.Find; with recursive the search goes on
        /// depth-first through all descendants.
        /// </summary>
        public static Transform Find(this Transform transform, string path, bool recursive)
        {
            Transform found = transform.Find(path);
            if (found != null || !recursive)
            {
                return found;
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                found = transform.GetChild(i).Find(path, true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A random element of the list.
        /// </summary>
        public static T TakeRandom<T>(this IList<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// The items from last to first. The current item may be removed while iterating.
        /// </summary>
        public static IEnumerable<T> ReverseIterate<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (i < list.Count)
                    yield return list[i];
            }
        }

        public static void LogError(this string message, UnityEngine.Object context = null, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0, [System.Runtime.CompilerServices.CallerFilePath] string filePath = "")
        {
            CSDebug.LogError(message, context, lineNumber, filePath);
        }

        /// <summary>
        /// x, y, z, w of the vector as the quaternion's components.
        /// </summary>
        public static Quaternion ToQuaternion(this Vector4 vector) => new Quaternion(vector.x, vector.y, vector.z, vector.w);

        public static Vector4 ToVector4(this Quaternion quaternion) => new Vector4(quaternion.x, quaternion.y, quaternion.z, quaternion.w);
    }
}
