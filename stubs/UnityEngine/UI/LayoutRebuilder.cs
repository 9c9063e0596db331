// Stand-in for the engine's UnityEngine.UI.LayoutRebuilder: runs the layout controllers of a rect and its children.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LayoutRebuilder : ICanvasElement
    {
        private RectTransform _toRebuild;

        private LayoutRebuilder(RectTransform controller)
        {
            _toRebuild = controller;
        }

        public Transform transform
        {
            get { return _toRebuild; }
        }

        public bool IsDestroyed()
        {
            return _toRebuild == null;
        }

        public void Rebuild(CanvasUpdate executing)
        {
            if (executing == CanvasUpdate.Layout)
            {
                ForceRebuildLayoutImmediate(_toRebuild);
            }
        }

        public void LayoutComplete()
        {
        }

        public void GraphicUpdateComplete()
        {
        }

        public override bool Equals(object obj)
        {
            LayoutRebuilder other = obj as LayoutRebuilder;
            return other != null && other._toRebuild == _toRebuild;
        }

        public override int GetHashCode()
        {
            return _toRebuild == null ? 0 : _toRebuild.GetHashCode();
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
            {
                return;
            }
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
            PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
        }

        private static void PerformLayoutControl(RectTransform rect, System.Action<ILayoutController> action)
        {
            if (rect == null)
            {
                return;
            }
            List<ILayoutController> controllers = new List<ILayoutController>();
            rect.GetComponents(controllers);
            controllers.RemoveAll(c => c is Behaviour && !((Behaviour)c).isActiveAndEnabled);
            for (int i = 0; i < controllers.Count; i++)
            {
                if (controllers[i] is ILayoutSelfController)
                {
                    action(controllers[i]);
                }
            }
            for (int i = 0; i < controllers.Count; i++)
            {
                if (!(controllers[i] is ILayoutSelfController))
                {
                    action(controllers[i]);
                }
            }
            // Unity skips the children of a rect that has no enabled layout controller; this stub
            // always recurses into every child.
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
            }
        }

        private static void PerformLayoutCalculation(RectTransform rect, System.Action<ILayoutElement> action)
        {
            if (rect == null)
            {
                return;
            }
            // Unity descends only from a rect that has an enabled layout element or a layout
            // group; this stub always descends.
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            }
            List<ILayoutElement> elements = new List<ILayoutElement>();
            rect.GetComponents(elements);
            for (int i = 0; i < elements.Count; i++)
            {
                Behaviour behaviour = elements[i] as Behaviour;
                if (behaviour == null || behaviour.isActiveAndEnabled)
                {
                    action(elements[i]);
                }
            }
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null)
            {
                return;
            }
            RectTransform layoutRoot = rect;
            for (RectTransform parent = rect.parent as RectTransform; parent != null; parent = parent.parent as RectTransform)
            {
                // Unity stops at a parent whose layout groups are all disabled, and does not
                // register a root that has no enabled controller; this stub checks neither.
                if (parent.GetComponent<ILayoutGroup>() == null)
                {
                    break;
                }
                layoutRoot = parent;
            }
            CanvasUpdateRegistry.TryRegisterCanvasElementForLayoutRebuild(new LayoutRebuilder(layoutRoot));
        }
    }
}
