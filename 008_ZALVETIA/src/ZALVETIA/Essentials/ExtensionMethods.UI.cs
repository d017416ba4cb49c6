using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public static partial class ExtensionMethods
    {
        private static readonly Vector3[] CornersHelper = new Vector3[4];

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
            return list[Random.Range(0, list.Count)];
        }
    }
}
