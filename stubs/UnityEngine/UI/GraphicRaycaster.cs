// Stand-in for the engine's UnityEngine.UI.GraphicRaycaster: hits the raycast-target graphics of its canvas whose rects hold the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas _canvas;

        protected GraphicRaycaster()
        {
        }

        private Canvas canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponent<Canvas>();
                }
                return _canvas;
            }
        }

        public override int sortOrderPriority
        {
            get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority; }
        }

        public override Camera eventCamera
        {
            get
            {
                if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
                {
                    return null;
                }
                return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (canvas == null)
            {
                return;
            }
            Camera camera = eventCamera;
            // Hits are appended from the last registered graphic back to the first and never
            // sorted, unlike Unity, which sorts them by depth so the front-most graphic comes
            // first.
            List<Graphic> graphics = new List<Graphic>(GraphicRegistry.GetGraphics());
            for (int i = graphics.Count - 1; i >= 0; i--)
            {
                Graphic graphic = graphics[i];
                if (graphic == null || !graphic.raycastTarget || graphic.canvas == null || graphic.canvas.rootCanvas != canvas.rootCanvas)
                {
                    continue;
                }
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, camera))
                {
                    continue;
                }
                if (!graphic.Raycast(eventData.position, camera))
                {
                    continue;
                }
                // Distance is always 0 in this stub, while Unity works it out from the camera for
                // a canvas that is not a screen-space overlay.
                RaycastResult result = new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    distance = 0f,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    depth = graphic.depth,
                    sortingLayer = canvas.sortingLayerID,
                    sortingOrder = canvas.sortingOrder
                };
                resultAppendList.Add(result);
            }
        }
    }
}
