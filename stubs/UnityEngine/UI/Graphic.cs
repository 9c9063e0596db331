// Stand-in for the engine's UnityEngine.UI.Graphic: holds color and material and builds its mesh into a VertexHelper; draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [ExecuteAlways]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        protected static Material s_DefaultUI;
        protected static Texture2D s_WhiteTexture;

        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        private RectTransform _rectTransform;
        private Canvas _canvas;
        private bool _vertsDirty;
        private bool _materialDirty;
        private readonly VertexHelper _vertexHelper = new VertexHelper();

        protected Graphic()
        {
        }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = new Material(Shader.Find("UI/Default"));
                }
                return s_DefaultUI;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public int depth
        {
            // This stub always gives 0, unlike Unity, which gives the canvas renderer's absolute
            // depth, or -1 while the graphic is not drawn.
            get { return 0; }
        }

        public RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        public Canvas canvas
        {
            get
            {
                if (_canvas == null)
                {
                    _canvas = GetComponentInParent<Canvas>();
                }
                return _canvas;
            }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture
        {
            get { return s_WhiteTexture; }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (!IsActive())
            {
                return;
            }
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive())
            {
                return;
            }
            _vertsDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive())
            {
                return;
            }
            _materialDirty = true;
            CanvasUpdateRegistry.RegisterCanvasElementForGraphicRebuild(this);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            _canvas = null;
            SetAllDirty();
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender)
            {
                return;
            }
            if (_vertsDirty)
            {
                UpdateGeometry();
                _vertsDirty = false;
            }
            if (_materialDirty)
            {
                UpdateMaterial();
                _materialDirty = false;
            }
        }

        public virtual void LayoutComplete()
        {
        }

        public virtual void GraphicUpdateComplete()
        {
        }

        /// <summary>
        /// This stub leaves the body empty, unlike Unity, which passes the material and mainTexture
        /// to the graphic's CanvasRenderer.
        /// </summary>
        protected virtual void UpdateMaterial()
        {
        }

        protected virtual void UpdateGeometry()
        {
            if (rectTransform != null && rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0)
            {
                OnPopulateMesh(_vertexHelper);
            }
            else
            {
                _vertexHelper.Clear();
            }
            // In this stub the mesh stays in the VertexHelper, unlike Unity, which then fills a
            // mesh from it and hands that mesh to the CanvasRenderer.
            List<Component> components = new List<Component>(GetComponents<Component>());
            for (int i = 0; i < components.Count; i++)
            {
                IMeshModifier modifier = components[i] as IMeshModifier;
                if (modifier != null)
                {
                    modifier.ModifyMesh(_vertexHelper);
                }
            }
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Vector4 v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);
            Color32 color32 = color;
            vh.Clear();
            vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public Rect GetPixelAdjustedRect()
        {
            // This stub does no pixel snapping, unlike Unity, which rounds the rect to pixels when
            // the canvas is pixel-perfect and not in world space.
            return rectTransform == null ? new Rect() : rectTransform.rect;
        }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // This stub ignores the point and the camera, unlike Unity, which also asks the
            // ICanvasRaycastFilter components above the graphic, such as a CanvasGroup.
            return isActiveAndEnabled && raycastTarget;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _canvas = null;
            GraphicRegistry.RegisterGraphic(this);
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            GraphicRegistry.UnregisterGraphic(this);
            CanvasUpdateRegistry.UnRegisterCanvasElementForRebuild(this);
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }
    }
}
