// Stand-in for the engine's UnityEngine.Canvas: holds its render settings; draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>
        /// Only ForceUpdateCanvases raises this event, where Unity also sends it before every
        /// render.
        /// </summary>
        public static event WillRenderCanvases willRenderCanvases;

        private float _scaleFactor = 1f;

        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public float scaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases()
        {
            if (willRenderCanvases != null)
            {
                willRenderCanvases();
            }
        }
    }
}
