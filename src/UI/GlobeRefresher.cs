/*
 * Regenerates operation points once the terror reset time has passed. Every frame, the check runs
 * only while this component is enabled and the top screen is neither TerrorAssault nor
 * MissionPrepare. It compares the time manager's current time with the stored reset time and sends
 * a GenerateOperateInfoPointsCommand through the server command event. A flag blocks further sends
 * until the command reports success or error. Other code can read that flag through the static
 * GetProgressState.
 */
namespace UI
{
    using ServerData;
    using ServerSide;
    using ServerSide.Commands;
    using ServerSide.UserInfoComponents;
    using UnityEngine;
    using Yarx;

    public class GlobeRefresher : MonoBehaviour
    {
        private const string EVENT_GET_PROGRESS_STATE = "GlobeRefresher.GetIsInProgressState";

        private UserInfo _userInfo;
        private TimeManager _timeManager;
        private bool _isInProgress;
        private CompositeDisposable _subscriptions;

        public void OnEnable()
        {
            this._subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<System.Action<bool>>(
                    GlobeRefresher.EVENT_GET_PROGRESS_STATE,
                    this.GetProgressState)
            };

            // Both are cached on every enable and read each frame by Update.
            this._userInfo = UserInfo.GetUserInfo();
            this._timeManager = TimeManager.Get();
        }

        private void GetProgressState(System.Action<bool> returnValue)
        {
            returnValue.Invoke(this._isInProgress);
        }

        public static bool GetProgressState()
        {
            // Defaults to false. The result is true only if an enabled instance's handler invokes
            // the callback before OnNext returns and a request is in flight.
            var isInProgress = false;
            CommandsStreams.Main.OnNext<System.Action<bool>>(
                EVENT_GET_PROGRESS_STATE,
                value =>
                {
                    isInProgress = value;
                });

            return isInProgress;
        }

        private void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref this._subscriptions);
        }

        // MonoBehaviour

        private void Update()
        {
            ScreenType topScreen = UIManager.GetTopScreen();

            if (topScreen == ScreenType.TerrorAssault || topScreen == ScreenType.MissionPrepare)
            {
                return;
            }

            var isTimeForRefresh = this._timeManager.Now > this._userInfo.TerrorInfo.ResetTime.CurrentValue;

            // Without the flag, the command would be sent again on every frame until the reset
            // time moves.
            if (isTimeForRefresh && !this._isInProgress)
            {
                this._isInProgress = true;
                GameCommandBase command = new GenerateOperateInfoPointsCommand(false)
                    {
                        OnError = error =>
                        {
                            Debug.LogError(error);
                            this._isInProgress = false;
                        },
                        OnSuccess = data =>
                        {
                            this._isInProgress = false;
                        }
                    };

                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            }
        }
    }
}
