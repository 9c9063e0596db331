// Stand-in for the engine's UnityEngine.RectOffset: padding on the four sides of a rect.
namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }
}
