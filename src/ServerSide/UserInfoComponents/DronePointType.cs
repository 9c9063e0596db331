/*
 * Kinds of drone destination, with None at 0 as the default.
 */
namespace ServerSide.UserInfoComponents
{
    public enum DronePointType
    {
        None = 0,
        Mine = 1, 
        Stash = 2, 
        FailedTerror = 3,
    }
}
