// Stand-in for the engine's UnityEngine.UI.MaskableGraphic: a graphic that masks may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField]
        private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (value == m_Maskable)
                {
                    return;
                }
                m_Maskable = value;
                SetMaterialDirty();
            }
        }
    }
}
