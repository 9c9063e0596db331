// Stand-in for the engine's UnityEngine.UI.RawImage: holds its texture and uv rect and builds a plain quad.
namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's RawImage, this stub has no uvRect and does not override OnPopulateMesh.
    /// </summary>
    public class RawImage : MaskableGraphic
    {
        [SerializeField]
        private Texture m_Texture;

        protected RawImage()
        {
        }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture == null)
                {
                    return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture;
                }
                return m_Texture;
            }
        }

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value)
                {
                    return;
                }
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }
    }
}
