// Stand-in for the engine's UnityEngine.UI.LayoutUtility: reads the min, preferred and flexible sizes of a rect's layout elements.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's LayoutUtility also has per-axis helpers such as GetMinWidth and GetPreferredHeight,
    /// and a GetLayoutProperty overload whose out parameter returns the element that gave the
    /// value; this stub has only the axis-indexed methods and the three-argument form.
    /// </summary>
    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0f) : GetLayoutProperty(rect, e => e.minHeight, 0f);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            if (axis == 0)
            {
                return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0f), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
            }
            return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0f), GetLayoutProperty(rect, e => e.preferredHeight, 0f));
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth, 0f) : GetLayoutProperty(rect, e => e.flexibleHeight, 0f);
        }

        public static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float min = defaultValue;
            int maxPriority = int.MinValue;
            List<ILayoutElement> elements = new List<ILayoutElement>();
            rect.GetComponents(elements);
            for (int i = 0; i < elements.Count; i++)
            {
                ILayoutElement layoutComp = elements[i];
                Behaviour behaviour = layoutComp as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }
                float prop = property(layoutComp);
                if (prop < 0)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                }
                else if (prop > min)
                {
                    min = prop;
                }
            }
            return min;
        }
    }
}
