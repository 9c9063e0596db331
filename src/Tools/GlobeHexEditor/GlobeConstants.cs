/*
 * Fixed sizes for the globe and its hex cells.
 */
namespace Tools.GlobeHexEditor
{
    public class GlobeConstants
    {
        public const float Radius = 3.2f;
        public const float HexRadius = .45f;
    }
}
