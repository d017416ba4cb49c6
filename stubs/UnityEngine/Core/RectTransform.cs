// Stands in for Unity's UnityEngine.RectTransform: anchors, pivot, size and anchored position; the rect
// is computed from the parent's rect and the anchors, as Unity documents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        internal Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 _anchoredPosition = Vector2.zero;
        internal Vector2 _sizeDelta = new Vector2(100f, 100f);
        internal Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => _anchorMin;
            set => ChangeRect(() => _anchorMin = value);
        }

        public Vector2 anchorMax
        {
            get => _anchorMax;
            set => ChangeRect(() => _anchorMax = value);
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => ChangeRect(() => _sizeDelta = value);
        }

        public Vector2 pivot
        {
            get => _pivot;
            set => ChangeRect(() => _pivot = value);
        }

        public Vector2 anchoredPosition
        {
            get => _anchoredPosition;
            set
            {
                _anchoredPosition = value;
                Changed();
            }
        }

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                ChangeRect(() =>
                {
                    _sizeDelta -= offset;
                    _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
                });
            }
        }

        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                ChangeRect(() =>
                {
                    _sizeDelta += offset;
                    _anchoredPosition += Vector2.Scale(offset, _pivot);
                });
            }
        }

        private Rect ParentRect => _parent is RectTransform parentRect ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect.size, _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The point of the anchor rectangle (in the parent's space) that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect;
            Vector2 min = parentRect.min + Vector2.Scale(parentRect.size, _anchorMin);
            Vector2 max = parentRect.min + Vector2.Scale(parentRect.size, _anchorMax);
            return min + Vector2.Scale(max - min, _pivot);
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return new Vector3(reference.x + _anchoredPosition.x, reference.y + _anchoredPosition.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            _anchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
            _localPosition.z = value.z;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null or short array logs the GetLocalCorners message here, where Unity's message
            // names GetWorldCorners; in both, nothing is written.
            GetLocalCorners(fourCornersArray);
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                return;
            }
            Matrix4x4 matrix = localToWorldMatrix;
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = matrix.MultiplyPoint3x4(fourCornersArray[i]);
            }
        }

        /// <summary>Applies a change and sends OnRectTransformDimensionsChange to the objects whose rect it changed.</summary>
        private void ChangeRect(Action apply)
        {
            var before = new List<KeyValuePair<RectTransform, Rect>>();
            CollectDependents(this, before);
            apply();
            Changed();
            foreach (KeyValuePair<RectTransform, Rect> entry in before)
            {
                if (entry.Key.rect != entry.Value)
                {
                    Engine.SendToBehaviours(entry.Key._gameObject, "OnRectTransformDimensionsChange");
                }
            }
        }

        private static void CollectDependents(RectTransform rt, List<KeyValuePair<RectTransform, Rect>> list)
        {
            list.Add(new KeyValuePair<RectTransform, Rect>(rt, rt.rect));
            foreach (Transform child in rt._children)
            {
                if (child is RectTransform childRect && childRect._anchorMin != childRect._anchorMax)
                {
                    CollectDependents(childRect, list);
                }
            }
        }
    }
}
