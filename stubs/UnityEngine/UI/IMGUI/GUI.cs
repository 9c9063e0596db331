// Stand-in for the engine's UnityEngine.GUI (immediate mode): draws nothing, a button is clicked when the host reports its label, fields keep their text.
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
            return EngineLoop.TakeClick(text);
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
