// Stand-in for Unity UI Extensions' UILineRenderer: holds its points; draws nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        public Vector2[] Points;
    }
}
