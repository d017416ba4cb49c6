/*
 * Turns the screen cursor into a snapped position and a selected element whenever the cursor moves
 * or the component is enabled. UpdateElement picks a camera, optionally maps the screen point to
 * the world through the handler, and asks registered snappers in descending priority. It stores
 * both world and screen snapped positions. A single SetChanged follows if either changed, and the
 * selected element, or null, is pushed to the optional binding. Listeners such as CursorMover
 * react to SetChanged.
 */
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using ZALVETIA.Essentials.Math;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace ZALVETIA.GameSDK.Cursor
{
    public class CursorPositionSnapper : SingletonInitializationBehaviour<CursorPositionSnapper>, IElementSelector
    {
        [SerializeField] Camera cursorCamera = default;
        /// <summary>
        /// Added to every stored world position on z, so the value read back from
        /// SnappedCursorPosition_WS already includes it.
        /// </summary>
        [SerializeField] float zOffset = -0.03f;
        [SerializeField, Tooltip("Only used when no IScreenToWorldHandler is provided and the world position gets calculated near the nearClippingPlane")] float nearClipOffset = 0.1f;

        List<IObjectSnapper> snappers = new List<IObjectSnapper>();

        // < Element selection >
        Vector3 _snappedCursorPosition_WS = default;
        Vector2 _snappedCursorPosition_SS = default;
        /// <summary>
        /// Set by either position setter and cleared in UpdateElement, so a move that changes both
        /// positions still triggers only one SetChanged.
        /// </summary>
        bool positionChanged = false;
        [Injected] SelectableElementRootBinding selectedElementBinding = default;
        [SerializeField] string selectedElementBindingName = default;
        // </ Element selection >

        [Injected] CursorPosition cursorPosition = default;

        [Injected] IScreenToWorldHandler screenToWorldHandler = default;
        [SerializeField] string screenToWorldHandlerName = default;

        public Camera CursorCamera => cursorCamera;

        public bool Active => true;
        public uint Priority => 0;

        [CheatGuiDisplayable(false, true, true)]
        public float DPI => Screen.dpi;

        [CheatGuiDisplayable(false, true, true)]
        public float DPCM => ScreenDimension.GetDotsPerCentimeter();

        public Vector3 SnappedCursorPosition_WS
        {
            get { return _snappedCursorPosition_WS; }
            // The comparison uses the offset position, so the same input value twice counts as
            // unchanged.
            private set
            {
                Vector3 position = value + new Vector3(0, 0, zOffset);
                if (_snappedCursorPosition_WS == position)
                {
                    return;
                }

                _snappedCursorPosition_WS = position;

                positionChanged = true;
            }
        }
        public Vector2 SnappedCursorPosition_SS
        {
            get { return _snappedCursorPosition_SS; }
            private set
            {
                if (_snappedCursorPosition_SS == value)
                {
                    return;
                }

                _snappedCursorPosition_SS = value;

                positionChanged = true;
            }
        }

        bool _snapped;
        public bool Snapped { get => _snapped; private set => _snapped = value; }

        protected override IEnumerable AwakeEx()
        {
            yield return WaitAll(base.AwakeEx(),
                (GetService(out cursorPosition, logErrorWhenNotFound: false)),
                (TryGetService(out screenToWorldHandler, screenToWorldHandlerName)),
                (TryGetService(out selectedElementBinding, selectedElementBindingName)));

            if (cursorCamera == null)
            {
                cursorCamera = Camera.main;
            }
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            cursorPosition.CursorPositionChanged_SS += CursorPosition_CursorPositionChanged_SS;

            UpdateElement();
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            cursorPosition.CursorPositionChanged_SS -= CursorPosition_CursorPositionChanged_SS;
        }

        private void CursorPosition_CursorPositionChanged_SS(Vector2 i)
        {
            UpdateElement();
        }

        public void RegisterObjectSnapper(IObjectSnapper snapper)
        {
            if (!snappers.Contains(snapper))
            {
                snappers.Add(snapper);

                snappers.Sort((IObjectSnapper x, IObjectSnapper y) =>
                {
                    return y.Priority.CompareTo(x.Priority);
                });
            }
        }

        public void UnRegisterObjectSnapper(IObjectSnapper snapper)
        {
            _ = snappers.Remove(snapper);
        }

        public void UpdateElement()
        {
            // Falls back to Camera.main when the assigned camera is missing or disabled. Without
            // any usable camera it returns before Snapped is reset, so the previous state remains.
            if (cursorCamera == null || !cursorCamera.enabled)
            {
                cursorCamera = Camera.main;
                if (cursorCamera == null || !cursorCamera.enabled)
                {
                    return;
                }
            }

            Snapped = false;

            Vector3 worldPosition = Vector3.zero;
            if (screenToWorldHandler != null)
            {
                // When the cursor cannot be mapped to the world nothing is updated.
                if (!screenToWorldHandler.ScreenToWorld(cursorCamera, cursorPosition.CursorPosition_SS, out worldPosition))
                {
                    return;
                }
            }

            ISelectableElement selectedElement = null;
            Vector3 snapPosition = Vector3.zero;

            // The first active snapper that succeeds wins. A failed attempt still writes its out
            // values, so without a snap, selectedElement holds what the last snapper tried
            // produced.
            foreach (IObjectSnapper snapper in snappers)
            {
                if (!snapper.Active)
                {
                    continue;
                }

                Snapped = snapper.TrySnapToElement(cursorCamera, cursorPosition.CursorPosition_SS, worldPosition, out snapPosition, out selectedElement);

                if (Snapped)
                {
                    break;
                }
            }

            if (Snapped)
            {
                SnappedCursorPosition_WS = snapPosition;
                // WorldToScreenPoint returns a Vector3, and the implicit conversion keeps only x
                // and y.
                SnappedCursorPosition_SS = cursorCamera.WorldToScreenPoint(snapPosition);
            }
            else if (screenToWorldHandler != null)
            {
                SnappedCursorPosition_WS = worldPosition;
                // This reads the property, so the screen position is projected from the world
                // point after zOffset has been added.
                SnappedCursorPosition_SS = cursorCamera.WorldToScreenPoint(SnappedCursorPosition_WS);
            }
            else
            {
                // With no handler, the world point lies nearClipOffset units in front of the
                // camera along the cursor ray. The screen position is the raw cursor.
                SnappedCursorPosition_WS = cursorCamera.ScreenToWorldPoint(Vector2Helper.ToVector3(cursorPosition.CursorPosition_SS, nearClipOffset));
                SnappedCursorPosition_SS = cursorPosition.CursorPosition_SS;
            }

            if (positionChanged)
            {
                positionChanged = false;

                SetChanged();
            }

            if(selectedElementBinding != null)
            {
                // Pushed on every update, including null when nothing was snapped, so the binding
                // clears its selection as the cursor moves away.
                selectedElementBinding.SetImmediate(selectedElement, this);
            }
        }
    }
}
