/*
 * Drives a soft alpha mask through shared materials. On enable it assigns AlphaMask to each listed
 * material that has an _AlphaMask property. It then sets that texture's offset and scale so its 0
 * to 1 range covers this RectTransform in canvas space.
 */
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    [ExecuteInEditMode]
    [AddComponentMenu("UI/SoftMaskScript")]
    public partial class SoftMask : MonoBehaviour
    {
        [Tooltip("Material to be used on UI elements to mask")]
        public List<Material> matList;

        [Tooltip("Texture to be used to do the soft alpha")]
        public Texture AlphaMask;

        private RectTransform rectTransform;
        private Transform canvasTransform;
        private Vector2 maskOffset = Vector2.zero;
        private Vector2 maskScale = Vector2.one;
        private Vector3[] m_WorldCorners;
        private Vector3[] m_CanvasCorners;

        public SoftMask()
        {
            m_WorldCorners = new Vector3[4];
            m_CanvasCorners = new Vector3[4];
        }

        private void OnEnable()
        {
            rectTransform = GetComponent<RectTransform>();
            if (rectTransform == null)
                return;

            Graphic graphic = GetComponent<Graphic>();
            // The canvas comes from a Graphic on the same object; without one, GetCanvasRect
            // returns an empty Rect.
            if (graphic != null)
                canvasTransform = graphic.canvas.transform;

            foreach (Material material in matList)
            {
                if (material != null && material.HasProperty("_AlphaMask"))
                    material.SetTexture("_AlphaMask", AlphaMask);
            }

            SetMask();
        }

        private void SetMask()
        {
            Rect canvasRect = GetCanvasRect();
            Vector2 size = canvasRect.size;
            // Scale is the inverse of the size, and the offset is the negated minimum corner
            // multiplied by that scale. A rect at (-100,-50) sized 200x100 gives scale
            // (0.005,0.01) and offset (0.5,0.5). Its lower-left corner then lands at UV 0 and its
            // upper-right at 1.
            maskScale.Set(1f / size.x, 1f / size.y);
            maskOffset = -canvasRect.min;
            maskOffset.Scale(maskScale);

            foreach (Material material in matList)
            {
                if (material != null && material.HasProperty("_AlphaMask"))
                {
                    material.SetTextureOffset("_AlphaMask", maskOffset);
                    material.SetTextureScale("_AlphaMask", maskScale);
                }
            }
        }

        public Rect GetCanvasRect()
        {
            if (canvasTransform == null)
                return default(Rect);

            // World corners come in the order bottom-left, top-left, top-right, bottom-right, so
            // corners 0 and 2 give the minimum and the size in canvas space.
            rectTransform.GetWorldCorners(m_WorldCorners);
            for (int i = 0; i < 4; i++)
                m_CanvasCorners[i] = canvasTransform.InverseTransformPoint(m_WorldCorners[i]);

            return new Rect(
                m_CanvasCorners[0].x,
                m_CanvasCorners[0].y,
                m_CanvasCorners[2].x - m_CanvasCorners[0].x,
                m_CanvasCorners[2].y - m_CanvasCorners[0].y);
        }
    }
}
