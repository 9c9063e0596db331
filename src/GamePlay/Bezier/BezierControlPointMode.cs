/*
 * Lists three Bezier control point modes, with Free as the default value.
 */
namespace GamePlay.Bezier
{
    public enum BezierControlPointMode
    {
        Free,
        Aligned,
        Mirrored,
    }
}
