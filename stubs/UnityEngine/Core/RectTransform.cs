// Stand-in for the engine's UnityEngine.RectTransform: anchors, pivot and size of a UI rectangle over a Transform.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        public Rect rect
        {
            get
            {
                Vector2 size = RectSize();
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { ChangeLayout(() => _anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { ChangeLayout(() => _anchorMax = value); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { ChangeLayout(() => _pivot = value); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { ChangeLayout(() => _sizeDelta = value); }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 local = localPosition;
                Vector2 anchor = AnchorReference();
                return new Vector2(local.x - anchor.x, local.y - anchor.y);
            }
            set
            {
                Vector2 anchor = AnchorReference();
                localPosition = new Vector3(anchor.x + value.x, anchor.y + value.y, localPosition.z);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x - _sizeDelta.x * _pivot.x, a.y - _sizeDelta.y * _pivot.y);
            }
            set
            {
                Vector2 old = offsetMin;
                Vector2 offset = new Vector2(value.x - old.x, value.y - old.y);
                Vector2 a = anchoredPosition;
                ChangeLayout(() => _sizeDelta = new Vector2(_sizeDelta.x - offset.x, _sizeDelta.y - offset.y));
                anchoredPosition = new Vector2(a.x + offset.x * (1f - _pivot.x), a.y + offset.y * (1f - _pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 a = anchoredPosition;
                return new Vector2(a.x + _sizeDelta.x * (1f - _pivot.x), a.y + _sizeDelta.y * (1f - _pivot.y));
            }
            set
            {
                Vector2 old = offsetMax;
                Vector2 offset = new Vector2(value.x - old.x, value.y - old.y);
                Vector2 a = anchoredPosition;
                ChangeLayout(() => _sizeDelta = new Vector2(_sizeDelta.x + offset.x, _sizeDelta.y + offset.y));
                anchoredPosition = new Vector2(a.x + offset.x * _pivot.x, a.y + offset.y * _pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize();
            Vector2 delta = _sizeDelta;
            if (axis == Axis.Horizontal)
            {
                delta.x = size - parentSize.x * (_anchorMax.x - _anchorMin.x);
            }
            else
            {
                delta.y = size - parentSize.y * (_anchorMax.y - _anchorMin.y);
            }
            sizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            bool vertical = edge == Edge.Top || edge == Edge.Bottom;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchorValue = end ? 1f : 0f;
            Vector2 min = _anchorMin;
            Vector2 max = _anchorMax;
            Vector2 delta = _sizeDelta;
            Vector2 position = anchoredPosition;
            if (vertical)
            {
                min.y = anchorValue;
                max.y = anchorValue;
                delta.y = size;
                position.y = end ? -inset - size * (1f - _pivot.y) : inset + size * _pivot.y;
            }
            else
            {
                min.x = anchorValue;
                max.x = anchorValue;
                delta.x = size;
                position.x = end ? -inset - size * (1f - _pivot.x) : inset + size * _pivot.x;
            }
            anchorMin = min;
            anchorMax = max;
            sizeDelta = delta;
            anchoredPosition = position;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        private Vector2 RectSize()
        {
            Vector2 parentSize = ParentSize();
            return new Vector2(parentSize.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, parentSize.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
        }

        private Vector2 ParentSize()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect != null)
            {
                return parentRect.RectSize();
            }
            return Vector2.zero;
        }

        // The point of the parent's rectangle that anchoredPosition counts from.
        private Vector2 AnchorReference()
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null)
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            float ax = _anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x;
            float ay = _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y;
            return new Vector2(r.xMin + r.width * ax, r.yMin + r.height * ay);
        }

        // Anchored positions stay when a size, an anchor or the pivot changes, here and below, like the engine's layout;
        // the scripts of a rectangle whose size changed hear OnRectTransformDimensionsChange.
        private void ChangeLayout(System.Action change)
        {
            List<KeyValuePair<RectTransform, Vector2>> kept = new List<KeyValuePair<RectTransform, Vector2>>();
            Collect(this, kept);
            List<Vector2> sizes = new List<Vector2>();
            foreach (KeyValuePair<RectTransform, Vector2> entry in kept)
            {
                sizes.Add(entry.Key.RectSize());
            }
            change();
            for (int i = 0; i < kept.Count; i++)
            {
                kept[i].Key.anchoredPosition = kept[i].Value;
            }
            for (int i = 0; i < kept.Count; i++)
            {
                if (kept[i].Key.RectSize() != sizes[i])
                {
                    kept[i].Key.gameObject.SendEngineMessage("OnRectTransformDimensionsChange");
                }
            }
        }

        private static void Collect(RectTransform rectTransform, List<KeyValuePair<RectTransform, Vector2>> kept)
        {
            kept.Add(new KeyValuePair<RectTransform, Vector2>(rectTransform, rectTransform.anchoredPosition));
            foreach (Transform child in rectTransform._children)
            {
                RectTransform childRect = child as RectTransform;
                if (childRect != null)
                {
                    Collect(childRect, kept);
                }
            }
        }
    }
}
