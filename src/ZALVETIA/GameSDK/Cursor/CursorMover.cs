/*
 * Moves this object to the snapped cursor position each time CursorPositionSnapper reports a
 * change. Transform mode uses the world position directly. RectTransform mode converts the snapped
 * screen position into the parent canvas's local space.
 */
using ZALVETIA.Essentials;
using System.Collections;
using UnityEngine;

namespace ZALVETIA.GameSDK.Cursor
{
    public class CursorMover : InitializationBehaviour
    {
        [SerializeField] MoveMode moveMode = MoveMode.Transform;

        CursorPositionSnapper cursorPositionSnapper = default;

        Canvas canvas = default;
        RectTransform canvasRect = default;
        RectTransform rectTransform = default;

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                GetService(out cursorPositionSnapper));

            // The canvas and rect references are cached only in RectTransform mode, and only that
            // mode reads them.
            if (moveMode == MoveMode.RectTransform)
            {
                canvas = GetComponentInParent<Canvas>();
                canvasRect = canvas.GetComponent<RectTransform>();

                rectTransform = GetComponent<RectTransform>();
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Forces a fresh snap when the cursor reappears, so the position is current before any
            // cursor movement.
            cursorPositionSnapper.UpdateElement();
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();

            switch (moveMode)
            {
                case MoveMode.Transform:
                    transform.position = cursorPositionSnapper.SnappedCursorPosition_WS;
                    break;
                case MoveMode.RectTransform:
                    // An overlay canvas needs a null camera for the conversion. Other render modes
                    // use the canvas's own world camera.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, cursorPositionSnapper.SnappedCursorPosition_SS, (canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera, out Vector2 movePos);
                    rectTransform.localPosition = movePos;
                    break;
            }
        }

        enum MoveMode
        {
            Transform,
            RectTransform
        }
    }
}
