// Stand-in for the engine's UnityEngine.GUI (immediate mode): draws nothing, buttons are never clicked, fields keep their text.
namespace UnityEngine
{
    public class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static string TextArea(Rect position, string text)
        {
            return text;
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return value;
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }
}
