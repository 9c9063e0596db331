/*
 * Lists five orientation modes, with ByTransform as 0 and the default value.
 */
namespace Network.Client.Movement
{
    public enum OrientationType
    {
        ByTransform,
        BySpline,
        Free,
        TwoAxis,
        UpDir
    }
}
