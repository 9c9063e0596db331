/*
 * Creates the cheats controller of a player; here it is always a CheatsController bound to that
 * player.
 */
using Network.Cheats;

namespace Network.Client
{
    public static class CheatsControllerFactory
    {
        public static ICheatsController Create(Player player)
        {
            return new CheatsController(player);
        }
    }
}
