using Network.Client;
using ServerData;
using ServerSide.Time;

namespace Duel
{
    /// <summary>
    /// Progress is the whole seconds the player has stayed alive since his last death.
    /// </summary>
    public class SurviveSomeTimeDuelTask : DuelTask
    {
        private readonly Player _player;
        private float _aliveTime;

        public SurviveSomeTimeDuelTask(Player player, DuelTasks taskSettings) : base(taskSettings)
        {
            _player = player;
        }

        public override void Update()
        {
            _aliveTime = _player.Alive ? _aliveTime + GameTime.DeltaTime : 0f;

            var seconds = (int)_aliveTime;
            if (seconds != CurrentProgress.CurrentValue)
            {
                CurrentProgress.OnNext(seconds);
            }
        }
    }
}
