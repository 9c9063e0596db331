using GamePlay;
using Network;
using ServerData;

namespace Duel
{
    /// <summary>
    /// Counts the enemies the player kills with his weapon, not with grenades, missiles or abilities.
    /// </summary>
    public class KillFromMainWeaponDuelTask : DuelTask
    {
        public KillFromMainWeaponDuelTask(DuelTasks taskSettings) : base(taskSettings)
        {
        }

        public override void OnHit(HpData hpData)
        {
            if (hpData.Health <= 0 && hpData.DamageInfo.GrenadeType == Grenade.TypeE.None && !hpData.IsExecutionerAbilityDamage)
            {
                CurrentProgress.OnNext(CurrentProgress.CurrentValue + 1);
            }
        }
    }
}
