// Stand-in for the engine's UnityEngine.GUIStyle: holds the style values that are set on it.
namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }

        public bool wordWrap { get; set; }
    }
}
