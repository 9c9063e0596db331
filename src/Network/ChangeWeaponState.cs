/*
 * Player state that, on entry, tells its player to change weapon and does nothing else.
 */
using Network.Client;

namespace Network
{
    public class ChangeWeaponState : PlayerState
    {
        public ChangeWeaponState(Player player) : base(player)
        {
        }

        public override void OnEnter()
        {
            Player.ChangeWeapon();
        }
    }
}
