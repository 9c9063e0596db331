/*
 * Launcher consumable. The Impact base gets the shared grenade cooldown from the storage settings,
 * plus the launcher's own aiming time, damage, height, radius and count. OnShoot fires the
 * missiles.
 */
using UnityEngine;

namespace Network.Client.Consumable
{
    /// <summary>
    /// A grenade launcher: once prepared it fires its missiles at the target, one after another
    /// from the launcher on the unit's shoulder.
    /// </summary>
    public class Launcher : Impact
    {
        public const string PREPARE_TRIGGER = "LauncherPrepare";

        private readonly int _missileCount;

        public override ConsumableType Type { get { return ConsumableType.Launcher; } }

        public override string PrepareTrigger { get { return PREPARE_TRIGGER; } }

        public Launcher(int id, ServerData.Storage storage, ServerData.Item.ItemBattle.ItemBattlePropertiesLauncher launcher, int count)
            : base(id, (float)storage.FightSettings.GrenadeCooldown.TotalSeconds, launcher.AimingTime, launcher.Damage, launcher.Height, launcher.Radius, count)
        {
            CriticalArea = new CriticalArea(launcher.CriticalRadius, launcher.CriticalMultiplier);
            // At least one missile is fired, even if the settings give 0 or less.
            _missileCount = Mathf.Max(1, launcher.MissileCount);
        }

        protected override ServerData.DamageTypes GetDamageType(ServerData.Storage storage)
        {
            // Launcher damage uses the explosive damage type.
            return DamageTypeCode.Explosive.GetDamageType(storage);
        }

        protected override void OnShoot(Player player)
        {
            var origin = player.CurrentUnit.transform.position;
            // One rotation is computed from the unit to Target and reused, so every missile starts
            // with the same heading and target.
            var direction = Quaternion.LookRotation(Target - origin);
            for (var i = 0; i < _missileCount; i++)
            {
                player.LaunchMissile(direction, Target, player, this);
            }
        }
    }
}
