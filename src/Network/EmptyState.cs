/*
 * Player state that overrides nothing, so it behaves exactly as its base.
 */
using Network.Client;

namespace Network
{
    public class EmptyState : PlayerState
    {
        public EmptyState(Player player) : base(player)
        {
        }
    }
}
