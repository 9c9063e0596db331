/*
 * On entry, clears the unit's active consumable and stops consumables. It frees slots in PVP, when
 * resurrection can't be bought, or when the player resurrects after death anyway. It then reports
 * the death and notifies any SplineMovement on the unit.
 */
using GamePlay;
using Network;
using Network.Client;
using UnityEngine;

namespace Network
{
    public class DeadState : PlayerState
    {
        public DeadState(Player player) : base(player)
        { }

        public override void OnEnter()
        {
            Unit unit = Player.CurrentUnit;
            // Without a current unit the state does nothing, not even Player.OnDeath.
            if(unit == null) return;
            unit.SetConsumableActive(ConsumableType.None);
            Player.StopConsumables(false);
            
            if(Player.CurrentGame.Mode == GameMode.PVP ||
                !Player.CanBuyResurrection || Player.WillResurrectAfterDeath)
                Player.FreeSlots();

            Player.OnDeath();

            var sp = unit.GetComponent<SplineMovement>();
            if (sp != null) sp.OnDead();
        }

        /// <summary>
        /// Hits are ignored while dead.
        /// </summary>
        public override void Hit(HpData data)
        { }
    }
}
