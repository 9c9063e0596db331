/*
 * Lists three view sides, with Right as 0 and the default value.
 */
namespace GamePlay
{
    public enum ViewSide
    {
        Right,
        Left,
        Center
    }
}
