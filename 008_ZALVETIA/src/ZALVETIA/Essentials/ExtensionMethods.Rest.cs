using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALVETIA.Essentials
{
    public static partial class ExtensionMethods
    {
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
    }
}
