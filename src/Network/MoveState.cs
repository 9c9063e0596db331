/*
 * Handles a player who is moving between positions. On entry it stops consumables and, for a local
 * player in PVP, widens the unit collider; on exit the collider goes back to size 1. Pressing fire
 * while moving switches to the stand state and forwards the shot there. Automatic weapons keep
 * firing each update while fire is held. A stop picks the stand or sit state from the slot's pose
 * restriction.
 */
using Network.AI;
using UnityEngine;

namespace Network
{
    public class MoveState : PlayerState
    {
        public const float PLAYER_COLLIDER_SIZE_IN_MOVEMENT = 1.5f;

        public MoveState(Client.Player player)
            : base(player)
        {
        }

        public override void OnEnter()
        {
            UpdateColliderSize(PLAYER_COLLIDER_SIZE_IN_MOVEMENT);
            Player.StopConsumables(false);
        }

        public override void OnExit()
        {
            UpdateColliderSize(1);
        }

        private void UpdateColliderSize(float value)
        {
            // Only Player-type players in PVP mode with a unit are resized; any other player keeps
            // its collider unchanged.
            if (Player.Type == Client.Player.PlayerType.Player && Player.CurrentUnit != null &&
                 Player.CurrentGame.Mode == GameMode.PVP)
            {
                Player.CurrentUnit.SetColliderSize(value);
            }
        }

        /// <summary>
        /// Overridden empty, so move messages arriving while already moving are ignored.
        /// </summary>
        public override void Move(MoveData data)
        {
        }

        public override void StopMove(Client.Player player)
        {
            var point = player.CurrentSlot;
            // Stand only when the slot exists and its point requires Pose.Stand; a missing slot
            // falls back to sit.
            var state = point != null && point.Point.PositionRestriction == Pose.Stand ? Player.StandState : Player.SitState;

            Player.ChangeState(state);
        }

        public override void ChangeWeapon()
        {
            Player.ChangeWeaponImpl();
        }

        public override void Fire()
        {
            // If a consumable takes the fire input, the shot is not forwarded.
            if (Player.ConsumablesOnFire())
            {
                return;
            }

            if (Player.FirePressed)
            {
                Player.ChangeState(Player.StandState);
                // Fire is called on the new current state, so the stand state handles the actual
                // shot.
                Player.CurrentState.Fire();
            }
        }

        public override void Consume(Client.Consumable.BaseConsumable consumable)
        {
            // Movement is stopped before switching to sit.
            StopMoving();
            Player.ChangeState(Player.SitState);
        }

        private void StopMoving()
        {
            Player.StopMove(false);
        }

        public override void UpdateLogic()
        {
            var weapon = Player.Weapon;

            // Only automatic-mode weapons fire here, and only while firing is allowed and the
            // button is held.
            if (weapon.CanShoot && Player.FirePressed && weapon.IsHasAutomaticFireMode)
            {
                Player.ShootImpl();
            }
        }
    }
}
