/*
 * Adds one to the task's progress for each hit that leaves the target at zero health or below and
 * came from a hand grenade. Missile kills are not counted.
 */
using GamePlay;
using Network;
using ServerData;

namespace Duel
{
    /// <summary>
    /// Counts the enemies the player kills with grenades.
    /// </summary>
    public class GrenadeKillDuelTask : DuelTask
    {
        public GrenadeKillDuelTask(DuelTasks taskSettings) : base(taskSettings)
        {
        }

        public override void OnHit(HpData hpData)
        {
            if (hpData.Health <= 0 && hpData.DamageInfo.GrenadeType == Grenade.TypeE.Grenade)
            {
                CurrentProgress.OnNext(CurrentProgress.CurrentValue + 1);
            }
        }
    }
}
