/*
 * Adds one to progress for every hit flagged as a headshot, whether or not it kills; other hits
 * leave progress unchanged.
 */
using Network;
using ServerData;

namespace Duel
{
    /// <summary>
    /// Counts the player's headshots.
    /// </summary>
    public class HeadshotDuelTask : DuelTask
    {
        public HeadshotDuelTask(DuelTasks taskSettings) : base(taskSettings)
        {
        }

        public override void OnHit(HpData hpData)
        {
            if (hpData.HeadShot)
            {
                CurrentProgress.OnNext(CurrentProgress.CurrentValue + 1);
            }
        }
    }
}
