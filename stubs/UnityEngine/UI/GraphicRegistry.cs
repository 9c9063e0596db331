// Stand-in for the engine's UnityEngine.UI.GraphicRegistry: the enabled graphics, for raycasting.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class GraphicRegistry
    {
        /// <summary>
        /// One list serves all canvases, unlike Unity, which keeps the graphics in a list per
        /// canvas.
        /// </summary>
        private static readonly List<Graphic> s_Graphics = new List<Graphic>();

        public static void RegisterGraphic(Graphic graphic)
        {
            if (!s_Graphics.Contains(graphic))
            {
                s_Graphics.Add(graphic);
            }
        }

        public static void UnregisterGraphic(Graphic graphic)
        {
            s_Graphics.Remove(graphic);
        }

        internal static List<Graphic> GetGraphics()
        {
            return s_Graphics;
        }
    }
}
