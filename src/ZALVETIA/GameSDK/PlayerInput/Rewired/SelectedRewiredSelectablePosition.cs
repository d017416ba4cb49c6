/*
 * Places and sizes the RectTransform rt over the currently selected RewiredSelectable held by an
 * injected binding. It recomputes from Update on every frame as well as on service changes, so it
 * follows selectables that move.
 */
using UnityEngine;
using System.Collections;
using ZALVETIA.Essentials.Math;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class SelectedRewiredSelectablePosition : InitializationBehaviour
    {
        [SerializeField]
        private RectTransform rt;
        [SerializeField]
        private new Canvas canvas;
        [SerializeField]
        private new Camera camera;
        [SerializeField]
        private Vector2 minViewportSize = new Vector2(0.05f, 0.05f);
        [SerializeField]
        private Vector2 maxViewportSize = new Vector2(0.2f, 0.2f);

        private RectTransform canvasRT;

        [Injected]
        private IBinding<RewiredSelectable> selectedRewiredSelectable;

        protected override System.Collections.IEnumerable AwakeEx()
        {
            // Waits for base setup and for the binding service before caching the canvas
            // RectTransform that the placement math uses.
            yield return InitializationBehaviour.WaitAll
            (
                base.AwakeEx(),
                base.GetService(out selectedRewiredSelectable)
            );
            this.canvasRT = this.canvas.GetComponent<RectTransform>();
        }

        private void Update()
        {
            OnServiceChanged();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            if (!this.selectedRewiredSelectable.IsBound)
            {
                return;
            }
            if (canvas == null)
            {
                return;
            }

            // Position and highlight size come from the bound selectable, and the position is
            // projected through camera into canvas space.
            var position = selectedRewiredSelectable.Data.GetPosition_WS(camera);
            var highlightSize = selectedRewiredSelectable.Data.HighlightSize;

            rt.anchoredPosition =
                TransformHelpers.WorldToCanvas(canvas, position, camera, canvasRT);

            // takes the full highlightsize and projects values to be multiple of the popup size
            Vector2 min = TransformHelpers.WorldToCanvas(canvas, position - highlightSize.ToVector3() / 2.0f, camera, canvasRT);
            Vector2 max = TransformHelpers.WorldToCanvas(canvas, position + highlightSize.ToVector3() / 2.0f, camera, canvasRT);
            // Abs keeps the size positive even when the projected corners come out in reverse
            // order.
            Vector2 size = (max - min).Abs();
            // Each side is clamped as a fraction of the canvas size. Example on a 1920-wide
            // canvas: 50 projected units is about 0.026, raised to 0.05, giving 96; 600 units is
            // about 0.31, cut to 0.2, giving 384.
            float x = Mathf.Clamp(size.x / canvasRT.sizeDelta.x, this.minViewportSize.x, this.maxViewportSize.x) * canvasRT.sizeDelta.x;
            float y = Mathf.Clamp(size.y / canvasRT.sizeDelta.y, this.minViewportSize.y, this.maxViewportSize.y) * canvasRT.sizeDelta.y;
            rt.sizeDelta = new Vector2(x, y);
        }
    }
}
