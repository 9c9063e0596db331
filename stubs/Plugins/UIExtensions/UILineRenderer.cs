// Stand-in for Unity UI Extensions' UILineRenderer: holds its points and thickness; draws nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public float LineThickness = 2;
        public Vector2[] Points;
    }
}
