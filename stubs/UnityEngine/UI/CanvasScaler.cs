// Stand-in for UnityEngine.UI.CanvasScaler and GraphicRaycaster: their settings held; the scaler computes the scale factor it would give the
// canvas; the raycaster finds the canvas's graphics under a screen position.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            // A world-space canvas is left alone here, while Unity gives it the dynamic
            // pixels-per-unit setting; Unity also sets the canvas's reference pixels per unit,
            // which this stub never does.
            if (canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace)
                canvas.scaleFactor = GetScaleFactor(new Vector2(Screen.width, Screen.height));
        }

        /// <summary>The factor the canvas gets for a screen of the given size (Unity's documented rules).</summary>
        private float GetScaleFactor(Vector2 screenSize)
        {
            // ConstantPhysicalSize also ends here with the fixed factor; Unity derives that mode's
            // factor from the screen's DPI.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize)
                return m_ScaleFactor;

            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                    float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    return Mathf.Pow(2, logWeightedAverage);
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
                    return null;
                // A screen-space-camera canvas with no camera set gets Camera.main here; Unity
                // gives null for that case.
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }

        /// <summary>
        /// Appends the canvas's active, enabled graphics that are raycast targets and whose screen rect holds the
        /// position, topmost (last drawn: later in the hierarchy) first; a CanvasGroup that does not block raycasts
        /// or an ICanvasRaycastFilter that rejects the point lets the ray through.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var camera = eventCamera;
            var graphics = GetComponentsInChildren<Graphic>();
            for (int depth = graphics.Length - 1; depth >= 0; depth--)
            {
                var graphic = graphics[depth];
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphic.rectTransform == null
                    || !RectTransformUtility.ScreenPointToWorldPointInRectangle(graphic.rectTransform, eventData.position, camera, out Vector3 worldPoint)
                    || !graphic.rectTransform.rect.Contains(graphic.rectTransform.InverseTransformPoint(worldPoint)) || !Hit(graphic.transform, eventData.position, camera))
                    continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject, module = this, depth = depth, worldPosition = worldPoint, screenPosition = eventData.position,
                    distance = camera != null ? Vector3.Distance(camera.transform.position, worldPoint) : 0f, index = resultAppendList.Count
                });
            }
        }

        private static bool Hit(Transform t, Vector2 position, Camera camera)
        {
            bool groups = true;
            // Walks all the way to the root; Unity stops after a canvas that overrides sorting.
            for (; t != null; t = t.parent)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                        continue;
                    if (component is CanvasGroup group && groups)
                    {
                        if (!group.blocksRaycasts)
                            return false;
                        groups = !group.ignoreParentGroups;
                    }
                    if (component is ICanvasRaycastFilter filter && !filter.IsRaycastLocationValid(position, camera))
                        return false;
                }
            }
            return true;
        }
    }
}
