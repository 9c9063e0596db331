// Stand-in for the engine's UnityEngine.UI.BaseMeshEffect: a component that changes the mesh of the graphic beside it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        private Graphic _graphic;

        protected BaseMeshEffect()
        {
        }

        protected Graphic graphic
        {
            get
            {
                if (_graphic == null)
                {
                    _graphic = GetComponent<Graphic>();
                }
                return _graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected override void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
            base.OnDisable();
        }

        /// <summary>
        /// Unity also marks the vertices dirty from OnValidate in the editor, and this stub has no
        /// such override.
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
            base.OnDidApplyAnimationProperties();
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
