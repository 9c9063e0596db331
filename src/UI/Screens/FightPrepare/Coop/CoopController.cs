/*
 * Drives the co-op matchmaking panel as a four-state machine. Search sends a search command, the
 * server's coop confirmation moves to Waiting, and SetAllyPrepare moves to AllyPrepare. Each state
 * change is published on the bus and toggles the shared close and league buttons. Update counts
 * down to the search or start deadline, which user info keeps updating. A coop bot arriving from
 * user info starts the mission, and when the start deadline expires the host gets a 5 second grace
 * delay before the notification.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.Coop
{
    [RequireComponent(typeof(Animator))]
    public class CoopController : MonoBehaviour
    {
        public const string EVENT_STATE_CHANGED = "CoopController.onStateChanged";
        public const string EVENT_GET_COOP_STATE = "CoopController.getCoopState";

        [SerializeField] private Text _timerLabel;
        [SerializeField] private Text _statusLabel;
        [SerializeField] private Text _userName;
        [SerializeField] private Image _flag;

        private UnityBehavior<CoopState> _state = new UnityBehavior<CoopState>(CoopState.None);
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Deadline while in Search. It is set locally in Search and overwritten whenever user info
        /// pushes SearchTime.
        /// </summary>
        private DateTime _searchTime;
        /// <summary>
        /// Deadline for Waiting and AllyPrepare. It comes from the coop confirmation or from
        /// StartTime pushes.
        /// </summary>
        private DateTime _confirmTime;
        private ILocalGame _localGame;
        /// <summary>
        /// The host's pending grace action. SetState clears this field, and the action compares
        /// itself against it, so a cleared or replaced action only hides the loader.
        /// </summary>
        private global::Common.Scheduler.IScheduledAction _waitingAllyTimeout;

        public UnityBehavior<CoopState> State
        {
            get { return _state; }
        }

        private void OnEnable()
        {
            // Every enable starts from None and restores the default button states.
            SetState(CoopState.None);
            var userInfo = UserInfo.GetUserInfo();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CoopInfo>("esrvConnection.coopConfirm", OnConfirm),
                CommandsStreams.Main.Subscribe<Action<CoopState>>(EVENT_GET_COOP_STATE, OnGetCoopState),
                CommandsStreams.Main.Subscribe<ScreenType, bool, object>("UIManager.openScreenWithContext", OnOpenScreen),
                userInfo.CoopInformation.SearchTime.Subscribe(OnSearchTime),
                userInfo.CoopInformation.StartTime.Subscribe(OnConfirmTime),
                userInfo.CoopInformation.CoopBot.Subscribe(OnCoopBot)
            };
        }

        /// <summary>
        /// Lets other code read the current state by publishing a callback on the bus.
        /// </summary>
        private void OnGetCoopState(Action<CoopState> setCoopState)
        {
            setCoopState(State.CurrentValue);
        }

        private void OnOpenScreen(ScreenType screenType, bool needHidePrev, object context)
        {
            var isCoopSearch = State.CurrentValue == CoopState.Search;
            // Opening the co-op invite screen during a search cancels the search without closing
            // this screen.
            if (screenType == ScreenType.CoopInvite && isCoopSearch)
            {
                Cancel(false);
            }
        }

        private void OnDisable()
        {
            ResetInterfaceState();
            _waitingAllyTimeout = null;
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void SetAllyPrepare(CoopInfo info)
        {
            _userName.text = info.User.Name;
            _flag.sprite = FlagUtils.GetFlagSprite(info.User.Country, Groups.Blue);
            SetState(CoopState.AllyPrepare);
        }

        public void Search(ILocalGame localGame)
        {
            var storage = ServerData.Storage.GetStorage();
            // The search deadline is the current time plus the configured maximum search time.
            _searchTime = TimeManager.Get().Now + storage.FightSettings.CoopMaxSearchTime;
            _localGame = localGame;
            SetState(CoopState.Search);
            var command = new CoopSearchCommand(_localGame.GetId(),
                _localGame.GetCurrentFightIndex(UserInfo.GetUserInfo()) + 1)
            {
                OnSuccess = data => { Debug.Log("CoopSearchCommand.success"); },
                OnError = message => { SetState(CoopState.None); }
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        private void OnConfirm(CoopInfo info)
        {
            _userName.text = info.Ally.Name;
            _flag.sprite = FlagUtils.GetFlagSprite(info.Ally.Country, Groups.Blue);
            _confirmTime = info.StartTime.CurrentValue.CreateFromUnixTime();
            SetState(CoopState.Waiting);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Pausing or quitting cancels through the synchronous send event.
            Cancel(true, true);
        }

        private void OnApplicationQuit()
        {
            Cancel(true, true);
        }

        private void OnSearchTime(int time)
        {
            _searchTime = time.CreateFromUnixTime();
        }

        private void OnConfirmTime(int time)
        {
            _confirmTime = time.CreateFromUnixTime();
        }

        /// <summary>
        /// This relies on _localGame having been set by Search. Afterwards CoopBot is reset to
        /// null, so each bot starts the mission once.
        /// </summary>
        private void OnCoopBot(PlayerInfo coopBot)
        {
            if (coopBot != null)
            {
                coopBot.IsAlly = true;
                _localGame.SetCoopBot(coopBot);
                MissionStarter.StartThroughSplashScreen(_localGame);
                UserInfo.GetUserInfo().CoopInformation.CoopBot.OnNext(null);
            }
        }

        [UsedImplicitly] public void OnCloseButtonClicked()
        {
            Cancel(true);
        }

        public void SetState(CoopState state)
        {
            // Clearing the field makes any scheduled host grace action return without firing the
            // notification.
            _waitingAllyTimeout = null;
            State.OnNext(state);
            CommandsStreams.Main.OnNext(EVENT_STATE_CHANGED, state);
            var storage = ServerData.Storage.GetStorage();
            switch (state)
            {
                case CoopState.Search:
                    var terror = _localGame as Terror;
                    // The timer label is shown only for Terror games whose type does not have
                    // LongSearchTime set.
                    var shouldEnableTimer = terror != null && !terror.Type.LongSearchTime;
                    _timerLabel.enabled = shouldEnableTimer;
                    _statusLabel.text = storage.GetPhrase("FPCoopWaiting");
                    CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (Action) OnCloseButtonClicked);
                    CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", true);
                    break;
                case CoopState.AllyPrepare:
                    _statusLabel.text = storage.GetPhrase("FPCoopWaitU");
                    CommandsStreams.Main.OnNext("CloseButton.EventSetActive", false);
                    CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", false);
                    break;
                case CoopState.Waiting:
                    _statusLabel.text = storage.GetPhrase("FPCoopPreparing");
                    CommandsStreams.Main.OnNext("CloseButton.EventSetActive", false);
                    CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", false);
                    break;
                // None, and any state without a case of its own, restores the default button
                // state.
                default:
                    ResetInterfaceState();
                    break;
            }
        }

        private static void ResetInterfaceState()
        {
            CommandsStreams.Main.OnNext("CloseButton.SetCloseCallback", (Action) null);
            CommandsStreams.Main.OnNext("CloseButton.EventSetActive", true);
            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", true);
        }

        public void Cancel(bool needCloseScreen, bool sendSync = false)
        {
            var prevState = State.CurrentValue;
            // Cancelling from None does nothing, which also makes repeated cancels harmless.
            if (prevState == CoopState.None)
            {
                return;
            }
            LoaderScreenController.ShowLoader(this, false);
            SetState(CoopState.None);
            var now = TimeManager.Get().Now;
            // Search uses the search deadline and the other states use the confirm deadline. If
            // that deadline has already passed, no command is sent and the cancel succeeds at
            // once.
            var triggerTime = prevState == CoopState.Search ? _searchTime : _confirmTime;

            if (triggerTime > now)
            {
                var command = new CoopCancelCommand
                {
                    OnSuccess = data => OnSuccessCancel(needCloseScreen, prevState),
                    OnError = data => OnErrorCancel()
                };
                var eventName = sendSync
                    ? "AuthServerBehaviour.sendCommandSync"
                    : "AuthServerBehaviour.sendCommand";
                CommandsStreams.Main.OnNext<GameCommandBase>(eventName, command);
            }
            else
            {
                OnSuccessCancel(needCloseScreen, prevState);
            }
        }

        private void OnErrorCancel()
        {
            LoaderScreenController.HideLoader(this);
            var message = ServerData.Storage.GetStorage().GetPhrase("CoopCantBeCanceled");
            UIManager.OpenScreen(ScreenType.Notification, Assets.Scripts.Common.Utils.WrapToContext(message), false);
        }

        private void OnSuccessCancel(bool needCloseScreen, CoopState state)
        {
            LoaderScreenController.HideLoader(this);
            // The screen is closed only when the cancel came from AllyPrepare and needCloseScreen
            // is true.
            if (needCloseScreen && state == CoopState.AllyPrepare)
            {
                CommandsStreams.Main.OnNext("UIManager.back");
            }
        }

        /// <summary>
        /// While not in None, this shows the time left, for example a deadline 20 seconds ahead
        /// shows 20 seconds through ToGameString. When the Search deadline passes, nothing else
        /// happens here. In other states past the deadline, a non-host closes the prepare screen
        /// and gets notified. The host instead shows a loader and schedules a single 5 second
        /// action, because _waitingAllyTimeout stays set until that action fires or SetState clears
        /// it.
        /// </summary>
        public void Update()
        {
            if (State.CurrentValue == CoopState.None)
            {
                return;
            }
            var now = TimeManager.Get().Now;
            var triggerTime = State.CurrentValue == CoopState.Search ? _searchTime : _confirmTime;

            if (now < triggerTime)
            {
                _timerLabel.text = (triggerTime - now).ToGameString(true);
            }
            else if (State.CurrentValue != CoopState.Search)
            {
                var isHost = UserInfo.GetUserInfo().CoopInformation.IsHost;
                if (!isHost)
                {
                    UIManager.CloseScreen(ScreenType.MissionPrepare);
                    OnTimerExpired("CoopPrepareTimeExpired");
                }
                else
                {
                    if (_waitingAllyTimeout == null)
                    {
                        LoaderScreenController.ShowLoader(this, false);
                        global::Common.Scheduler.IScheduledAction scheduled = null;
                        Action act = () =>
                        {
                            LoaderScreenController.HideLoader(this);
                            // If SetState or a newer schedule has replaced the field in the
                            // meantime, this action only hides the loader.
                            if (_waitingAllyTimeout != scheduled)
                            {
                                return;
                            }
                            _waitingAllyTimeout = null;
                            OnTimerExpired("CoopAllyPrepareTimeExpired");
                        };
                        scheduled = global::Common.Scheduler.ScheduledActionFactory.CreateDelayedAction(act, 5f);
                        _waitingAllyTimeout = scheduled;
                        CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", _waitingAllyTimeout);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the named phrase, drops back to None, and asks the prepare screen to refresh its
        /// companion model.
        /// </summary>
        private void OnTimerExpired(string notificationText)
        {
            Notification.Show(ServerData.Storage.GetStorage().GetPhrase(notificationText),
                Notification.NotificationScreenType.Notification);
            SetState(CoopState.None);
            CommandsStreams.Main.OnNext("FightPrepareScreen.EventUpdateCompanionModel");
        }

        public enum CoopState
        {
            None,
            Search,
            Waiting,
            AllyPrepare
        }
    }
}
