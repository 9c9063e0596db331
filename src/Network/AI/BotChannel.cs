/*
 * Lists bot channels 0 to 4, with Empty as 0 and the default value.
 */
namespace Network.AI
{
    public enum BotChannel
    {
        Empty = 0,
        Channel1 = 1,
        Channel2 = 2,
        Channel3 = 3,
        Channel4 = 4,
    }
}
