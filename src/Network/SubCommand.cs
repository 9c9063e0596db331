/*
 * Defines the short-typed code that marks a game event sub-command.
 */
namespace Network
{
    public enum SubCommand : short
    {
        GameEvent = 1059
    }
}
