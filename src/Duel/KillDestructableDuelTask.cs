/*
 * Adds one to progress for every destroyed destructable, without checking the destructable passed
 * in.
 */
using ServerData;

namespace Duel
{
    /// <summary>
    /// Counts the destructables the player destroys.
    /// </summary>
    public class KillDestructableDuelTask : DuelTask
    {
        public KillDestructableDuelTask(DuelTasks taskSettings) : base(taskSettings)
        {
        }

        public override void OnDestructableDestroy(Destructable destructble)
        {
            CurrentProgress.OnNext(CurrentProgress.CurrentValue + 1);
        }
    }
}
