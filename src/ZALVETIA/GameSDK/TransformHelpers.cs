using UnityEngine;

namespace ZALVETIA.GameSDK
{
    /// <summary>
    /// Positions of scene and UI objects in screen, world and canvas space. UI objects count from
    /// the centre of their rect; on an overlay canvas their world coordinates are screen pixels.
    /// </summary>
    public static class TransformHelpers
    {
        public static Vector2 GetPosition_SS(Transform transform, Camera camera)
        {
            Vector3 position = GetCenter(transform);
            if (camera == null || IsOnOverlayCanvas(transform))
            {
                return position;
            }
            return camera.WorldToScreenPoint(position);
        }

        public static Vector3 GetPosition_WS(Transform transform, Camera camera)
        {
            Vector3 position = GetCenter(transform);
            if (camera != null && IsOnOverlayCanvas(transform))
            {
                return camera.ScreenToWorldPoint(new Vector3(position.x, position.y, camera.nearClipPlane));
            }
            return position;
        }

        /// <summary>
        /// The point of the canvas rect, relative to its pivot, under which the world position appears.
        /// </summary>
        public static Vector2 WorldToCanvas(Canvas canvas, Vector3 worldPosition, Camera camera, RectTransform canvasRT)
        {
            Vector2 screenPosition = camera == null ? (Vector2)worldPosition : (Vector2)camera.WorldToScreenPoint(worldPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRT, screenPosition,
                canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera, out Vector2 localPosition);
            return localPosition;
        }

        private static Vector3 GetCenter(Transform transform)
        {
            RectTransform rectTransform = transform as RectTransform;
            return rectTransform == null ? transform.position : rectTransform.TransformPoint(rectTransform.rect.center);
        }

        private static bool IsOnOverlayCanvas(Transform transform)
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay;
        }
    }
}
