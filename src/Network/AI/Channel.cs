/*
 * Mirrors BotChannel value by value through int casts, so Channel and BotChannel convert to each
 * other by cast.
 */
namespace Network.AI
{
    public enum Channel
    {
        /// <summary>
        /// None takes BotChannel.Empty's value, so both are 0.
        /// </summary>
        None = (int)BotChannel.Empty,

        Channel1 = (int)BotChannel.Channel1,
        Channel2 = (int)BotChannel.Channel2,
        Channel3 = (int)BotChannel.Channel3,
        Channel4 = (int)BotChannel.Channel4,
    }
}
