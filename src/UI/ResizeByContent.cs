/*
 * Sizes its RectTransform to the sum of its direct children's widths, heights or both. This runs
 * when the layout system calls the self-controller methods, and once more on the frame after
 * enabling. A child that is itself a layout self-controller is laid out before it is measured, so
 * nested sizers resize from the inside out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class ResizeByContent : UIBehaviour, ILayoutSelfController
    {
        [SerializeField]
        private bool _resizeWidth;
        [SerializeField]
        private bool _resizeHeight;

        protected override void OnEnable()
        {
            base.OnEnable();
            StartCoroutine(RebuildNextFrame());
        }

        public void SetLayoutHorizontal()
        {
            if (!_resizeWidth)
                return;

            var rectTransform = GetComponent<RectTransform>();
            float width = 0f;
            // Iterating a Transform visits every direct child, inactive ones included, and no
            // spacing or padding is added; with no children the width becomes 0.
            foreach (RectTransform child in rectTransform)
            {
                var controller = child.GetComponent<ILayoutSelfController>();
                if (controller != null)
                    controller.SetLayoutHorizontal();

                width += child.rect.width;
            }

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        }

        public void SetLayoutVertical()
        {
            if (!_resizeHeight)
                return;

            var rectTransform = GetComponent<RectTransform>();
            float height = 0f;
            foreach (RectTransform child in rectTransform)
            {
                var controller = child.GetComponent<ILayoutSelfController>();
                if (controller != null)
                    controller.SetLayoutVertical();

                height += child.rect.height;
            }

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        private IEnumerator RebuildNextFrame()
        {
            // Waiting one frame lets children created or laid out on enable get their sizes before
            // they are summed.
            yield return null;
            SetLayoutVertical();
            SetLayoutHorizontal();
        }
    }
}
