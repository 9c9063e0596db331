// Stand-in for the engine's UnityEngine.Texture: holds its size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        private int _width;
        private int _height;

        public virtual int width
        {
            get { return _width; }
            set { _width = value; }
        }

        public virtual int height
        {
            get { return _height; }
            set { _height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;
    }
}
