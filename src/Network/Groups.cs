/*
 * Lists two teams: Blue is 0 and the default value, and Red is 1.
 */
namespace Network
{
    public enum Groups
    {
        Blue,
        Red,
    }
}
