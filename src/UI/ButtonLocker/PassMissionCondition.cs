using ServerData;
using ServerSide;
using Yarx;
using Yarx.Subjects;

namespace UI.ButtonLocker
{
    /// <summary>
    /// Unlock condition that becomes completed once the player has passed the mission with the
    /// given id; it is checked again on every missions update.
    /// </summary>
    public class PassMissionCondition : IUnlockCondtion
    {
        public UnityBehavior<bool> IsCompleted { get; private set; }

        private readonly Mission _mission;
        private readonly UserInfo _userInfo;
        private CompositeDisposable _subscriptions;

        public PassMissionCondition(int missionId, Storage storage, UserInfo userInfo)
        {
            _mission = storage.Missions[missionId];
            _userInfo = userInfo;
            IsCompleted = new UnityBehavior<bool>(_mission.IsPassed(userInfo));

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(UserInfo.EVENT_MISSIONS_UPDATED, OnMissionsUpdated)
            };
        }

        private void OnMissionsUpdated()
        {
            bool isPassed = _mission.IsPassed(_userInfo);
            if (isPassed != IsCompleted.CurrentValue)
            {
                IsCompleted.OnNext(isPassed);
            }
        }

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
