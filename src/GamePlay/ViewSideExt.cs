/*
 * Maps a ViewSide to a sign: Center 0, Left -1, any other value 1.
 */
namespace GamePlay
{
    public static class ViewSideExt
    {
        public static float GetSingle(this ViewSide side)
        {
            return side == ViewSide.Center ? 0.0f : side == ViewSide.Left ? -1.0f : 1.0f;
        }
    }
}
