/*
 * Player state that adds nothing to the base state beyond its constructor.
 */
using Network.Client;

namespace Network
{
    public class ChosenDeathState : PlayerState
    {
        public ChosenDeathState(Player player) : base(player)
        {
        }
    }
}
