/*
 * Crouched player state. Entering sets the Sit pose and movement input is ignored. Stand-up,
 * weapon change and hide requests go to the player's implementations. Fire first offers the press
 * to consumables and otherwise switches to StandState.
 */
using UnityEngine;

namespace Network
{
    public class SitState : PlayerState
    {
        public SitState(Client.Player player) : base(player)
        {
        }

        public override void OnEnter()
        {
            if (Player.CurrentUnit != null)
            {
                Player.CurrentUnit.CurrentPose = Pose.Sit;
            }
        }

        public override void Move(MoveData data)
        {
        }

        public override void Up()
        {
            Player.UpImpl();
        }

        public override void Hide()
        {
            // Consumables are stopped before SitImpl runs.
            Player.StopConsumables();

            Player.SitImpl();
        }

        public override void ChangeWeapon()
        {
            Player.ChangeWeaponImpl();
        }

        public override void Fire()
        {
            if (Player.ConsumablesOnFire())
            {
                return;
            }
            
            // Only a pressed fire button leaves the crouch; no shot is fired here.
            if (Player.FirePressed)
            {
                Player.ChangeState(Player.StandState);
            }
        }
    }
}
