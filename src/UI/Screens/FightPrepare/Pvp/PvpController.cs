/*
 * Runs the PvP part of fight preparation, which is a state stream that goes from Prepare to
 * SearchGroup to Countdown. It also sends the server commands to search, accept an invite or leave
 * a group, and it handles the countdown that finally opens the fight screen. Init shows the panel,
 * pushes UI enable flags through CommandsStreams.Main and subscribes to server, user info and
 * animator events. OnDisable disposes those subscriptions, restores the flags and leaves any open
 * group. Init has to run first, because the other methods use the user info, the animator
 * controller and the matching helper it stores.
 */
using System;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Yarx;
using Yarx.Subjects;
using UI.Screens.BaseMission;
using UI.Screens.NewLeague;
using UnityEngine;

namespace UI.Screens.FightPrepare.Pvp
{
    [RequireComponent(typeof(Animator))]
    public class PvpController : MonoBehaviour
    {
        /// <summary>
        /// Starts in Prepare. It moves to SearchGroup while searching or in a group, and to
        /// Countdown once the server starts counting, after which the close button is ignored.
        /// </summary>
        public enum PvpState
        {
            SearchGroup = 4,
            Prepare = 5,
            Countdown = 6,
        }

        public const string EVENT_START_PVP_COUNTDOWN = "PvpController.startPvpCountdown";
        public const string EVENT_START_PVP_SEARCH = "PvpController.startPvpSearch";
        public const string EVENT_START_PVP_TIMER = "PvpController.EventStartPvpTimer";
        public const string EVENT_GET_STATE = "PvpController.EventGetState";

        /// <summary>
        /// Holds the current state and notifies subscribers. Init subscribes slot visibility to it,
        /// and EVENT_GET_STATE answers with its current value.
        /// </summary>
        readonly UnityBehavior<PvpState> _state = new UnityBehavior<PvpState>(PvpState.Prepare); 

        public UnityBehavior<PvpState> State => _state;
        
        [SerializeField] PvpCountdownTimerView _pvpCountdownTimer;
        [SerializeField] GameObject _challengeTimerObj;
        
        Animator _animator;

        CompositeDisposable _subscriptions;
        FightPrepareAnimatorController _fightPrepareAnimator;

        bool _isPvp;
        /// <summary>
        /// Blocks a second leave command until the first one answers. It is cleared on both success
        /// and error.
        /// </summary>
        bool _leaveRequestSent;
        
        /// <summary>
        /// True while FreePvPTimer has time left, which makes a new search use the paid
        /// PvpSearchCommand instead of the free one.
        /// </summary>
        bool _isNotFree;

        UserInfo _userInfo;
        PvpMatchingHelper _matchingHelper;

        /// <summary>
        /// Makes the last-three-seconds lockdown in OnTick run only once. It is reset by Init and
        /// by each new search.
        /// </summary>
        bool _oneSecondSignalReceived;

        ScreenType _screenType;

        void Awake()
        {
            NewLeagueScreen.UpdateStartLeague();

            _animator = GetComponent<Animator>();
        }

        public void Init(FightPrepareAnimatorController fightPrepareAnimator, PvpMatchingHelper matchingHelper, ScreenType screenType)
        {
            _isPvp = true;
            _fightPrepareAnimator = fightPrepareAnimator;

            _userInfo = UserInfo.GetUserInfo();
            gameObject.SetActive(true);
            _animator.SetBool("isActive", true);
            // ChallengeState is 2 while a PvP challenge is active and 1 otherwise.
            // OnStartCountdown sets it to 0.
            _animator.SetInteger("ChallengeState", _userInfo.PvpChallenge.IsActive.CurrentValue ? 2 : 1);
            _challengeTimerObj.SetActive(_userInfo.PvpChallenge.IsActive.CurrentValue);
            
            _matchingHelper = matchingHelper;
            _screenType = screenType;
            
            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", true);
            CommandsStreams.Main.OnNext("FightPrepareConsumableSelection.EventSetPurchaseActive", true);
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", OnCloseButtonClick);
            
            UpdateSlotsVisibility();
            
            // Drops the subscriptions of an earlier Init, so calling Init again does not subscribe
            // twice.
            Assets.Scripts.Common.Utils.Dispose(_subscriptions);
            // The overlay, state and top-screen subscriptions all recompute slot visibility. A
            // cleared close callback is put back to this controller, the coop notifier is always
            // told no, and the server countdown events drive the state and the timer.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<bool>>("CoopPvpNotifier.EventCanShowNotify", OnCanShowNotify),
                CommandsStreams.Main.Subscribe<Action>("CloseButton.SetCloseCallback", OnSetCloseButtonCallback),

                _fightPrepareAnimator.ConsumablesShown.Subscribe(overlayShown => { UpdateSlotsVisibility(); }),
                _fightPrepareAnimator.SelectionsShown.Subscribe(overlayShown => { UpdateSlotsVisibility(); }),
                State.Subscribe(state => { UpdateSlotsVisibility(); }),
                
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.EventTopScreenChanged", 
                    _ =>
                    {
                        // Slots only show on MissionPrepare, so every change of top screen
                        // re-checks them.
                        UpdateSlotsVisibility();
                    }),

                _userInfo.FreePvPTimer.Subscribe(OnTimerChanged),
                
                CommandsStreams.Main.Subscribe(Network.Server.EVENT_START_COUNTDOWN, OnStartCountdown),
                
                CommandsStreams.Main.Subscribe("PvpInfo.EventPvpInfoUpdated", OnPvpInfoUpdated),
                CommandsStreams.Main.Subscribe<TimeSpan>(Network.Server.EVENT_TICK, OnTick),
                CommandsStreams.Main.Subscribe(Network.Server.EVENT_END_COUNTDOWN, OnEndCountdown),
                
                FightPrepareWeaponToogle.AllWeaponsAreAlone.Subscribe(OnBestWeaponStateChange),
                _userInfo.PvpChallenge.IsActive.Subscribe(OnChallengeStateChange),

                CommandsStreams.Main.Subscribe<Action<PvpState>>(EVENT_GET_STATE, action => action.Invoke(State.CurrentValue))
            };
            
            // Loads the digit sprites, which SetTime in OnTick needs.
            _pvpCountdownTimer.Init();
            _oneSecondSignalReceived = false;
        }

        public static PvpState GetState()
        {
            // The answer comes from whichever controller is subscribed to EVENT_GET_STATE, which
            // is one that has run Init and is not yet disabled.
            return Assets.Scripts.Common.Utils.GetFromStream<PvpState>(EVENT_GET_STATE, null);
        }

        void OnChallengeStateChange(bool isActive)
        {
            // Only the challenge ending changes anything here. The active look is set by Init, the
            // close button and LeaveGroup.
            if (isActive)
            {
                return;
            }

            _challengeTimerObj.SetActive(false);
            _animator.SetInteger("ChallengeState", 1);
        }

        void OnBestWeaponStateChange(bool val)
        {
            // Uses the aspect ratio. At 1920x1080 (1.78) nothing changes, while at 1024x768 (1.33)
            // "isBest" is set to the opposite of the flag.
            var sc = (float) Screen.width / Screen.height;
            if (sc >= 1.7f)
                return;
            
            _animator.SetBool("isBest", !val);
        }

        void OnTimerChanged(TimeSpan timeLeft)
        {
            // A zero or negative timer counts as free.
            _isNotFree = timeLeft > TimeSpan.Zero;
        }

        public void StartPvpSearch()
        {
            _challengeTimerObj.SetActive(false);
            // While already searching, a repeated call only hides the challenge timer.
            if (State.CurrentValue == PvpState.SearchGroup)
            {
                return;
            }
            
            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", false);
            CommandsStreams.Main.OnNext("OpenBankOnClick.EventSetActive", false);
            CommandsStreams.Main.OnNext("FightPrepareConsumableSelection.EventSetPurchaseActive", false);
            CommandsStreams.Main.OnNext("CoopColorizedButton.EventSetColorized", false);
            CommandsStreams.Main.OnNext("FightPrepareAnimatorController.EventLockButtons", false);
            CommandsStreams.Main.OnNext("FightPrepareConsumableButton.EventLockButton", false);

            CommandsStreams.Main.OnNext(EVENT_START_PVP_SEARCH);

            // The state switches to SearchGroup before the command is sent, so the UI reacts at
            // once. A server error sets it back to Prepare, and success does nothing here because
            // later progress comes from the countdown events.
            State.OnNext(PvpState.SearchGroup);

            var command = CreateSearchCommand();

            command.OnSuccess = data => { };
            command.OnError = error => { State.OnNext(PvpState.Prepare); };

            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", command);
            _oneSecondSignalReceived = false;
        }

        GameCommandBase CreateSearchCommand()
        {
            if (_matchingHelper.CreateGroup)
            {
                // Creating a group sends the paid or free search depending on _isNotFree.
                // Otherwise the player joins the invited group by its id.
                return _isNotFree ?  (GameCommandBase) new PvpSearchCommand() : new FreePvpSearchCommand();
            }

            return new PvpAcceptInviteCommand(_matchingHelper.InviteInfo.Id);
        }

        void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);

            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", true);
            CommandsStreams.Main.OnNext("OpenBankOnClick.EventSetActive", true);
            CommandsStreams.Main.OnNext("FightPrepareConsumableSelection.EventSetPurchaseActive", true);
            CommandsStreams.Main.OnNext("CoopColorizedButton.EventSetColorized", false);
            CommandsStreams.Main.OnNext("FightPrepareAnimatorController.EventLockButtons", false);
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", null);
            CommandsStreams.Main.OnNext("PvpUserSlotsController.SetActive", false);
            CommandsStreams.Main.OnNext("FightPrepareConsumableButton.EventLockButton", false);

            var fightInfoState = UserInfo.GetUserInfo().FightInfo.State;
            // Leaves only when the fight has not started, this controller was in PvP and a group
            // id other than -1 exists, and it does so without the loader. LeaveGroup still skips
            // the call if the state is Prepare or a leave is already pending.
            if (fightInfoState.CurrentValue != ServerSide.UserInfoComponents.FightInfo.StateE.Started && _isPvp && _userInfo.PvpInformation.GroupId.CurrentValue != -1)
            {
                LeaveGroup(false, false);
            }

            _isPvp = false;
        }

        void UpdateSlotsVisibility()
        {
            var overlayShown = _fightPrepareAnimator.ConsumablesShown.CurrentValue || _fightPrepareAnimator.SelectionsShown.CurrentValue;
            
            // Slots are visible only when MissionPrepare is on top, neither the consumables nor
            // the selection overlay is shown, and the state is not Prepare.
            SetUserSlotsVisible(UIManager.GetTopScreen() == ScreenType.MissionPrepare && !overlayShown && State.CurrentValue != PvpState.Prepare);
        }
        
        void SetUserSlotsVisible(bool isVisible)
        {
            CommandsStreams.Main.OnNext("PvpUserSlotsController.SetActive", isVisible);
        }

        void OnCanShowNotify(Action<bool> callback)
        {
            // Always answers false, so the notifier does not show while this controller is
            // subscribed.
            callback(false);
        }

        void OnSetCloseButtonCallback(Action callback)
        {
            // Whenever the close callback is cleared, this controller's handler is registered
            // again. OnDisable clears it only after disposing this subscription, so it is not
            // restored then.
            if (callback == null)
            {
                CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", OnCloseButtonClick);
            }
        }

        void OnCloseButtonClick()
        {
            // The close button is ignored during the countdown, leaves the group while searching,
            // and otherwise goes back a screen.
            if (State.CurrentValue == PvpState.Countdown)
            {
                return;
            }
            
            if (State.CurrentValue == PvpState.SearchGroup)
            {
                LeaveGroup(false);
            }
            else
            {
                CommandsStreams.Main.OnNext("UIManager.back");
            }
            
            _challengeTimerObj.SetActive(_userInfo.PvpChallenge.IsActive.CurrentValue);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // Pausing and quitting both leave through the synchronous send path and show the
                // loader.
                LeaveGroup(true);
            }
        }

        void OnApplicationQuit()
        {
            LeaveGroup(true);
        }

        public void LeaveGroup(bool sendSync, bool showLoading = true)
        {
            // Nothing is sent when not in PvP, when a leave is pending, or when the state is
            // Prepare.
            if (!_isPvp || _leaveRequestSent || State.CurrentValue == PvpState.Prepare)
            {
                return;
            }
            if (showLoading)
            {
                LoaderScreenController.ShowLoader(this);
            }

            _leaveRequestSent = true;

            var command = new PvpLeaveGroupCommand
            {
                OnSuccess = data =>
                {
                    _leaveRequestSent = false;
                    LoaderScreenController.HideLoader(this);
                    // If the user info says the player is waiting for the start after leaving, the
                    // countdown event is published instead of returning to Prepare.
                    if (_userInfo.PvpInformation.IsWaitingForStart)
                    {
                        CommandsStreams.Main.OnNext(EVENT_START_PVP_COUNTDOWN);
                    }
                    else
                    {
                        State.OnNext(PvpState.Prepare);
                    }
                }, 
                OnError = OnLeaveError
            };
            var commandType = sendSync ? "AuthServerBehaviour.sendCommandSync" : "AuthServerBehaviour.sendCommand";
            CommandsStreams.Main.OnNext(commandType, (GameCommandBase) command);
            
            // The UI flags are restored right after sending, without waiting for the server's
            // answer.
            CommandsStreams.Main.OnNext("OpenLeagueScreenOnClick.setLeagueEnableState", true);
            CommandsStreams.Main.OnNext("OpenBankOnClick.EventSetActive", true);
            CommandsStreams.Main.OnNext("FightPrepareConsumableSelection.EventSetPurchaseActive", true);
            CommandsStreams.Main.OnNext("CoopColorizedButton.EventSetColorized", false);
            CommandsStreams.Main.OnNext("FightPrepareAnimatorController.EventLockButtons", false);
            CommandsStreams.Main.OnNext("FightPrepareConsumableButton.EventLockButton", false);
            _challengeTimerObj.SetActive(_userInfo.PvpChallenge.IsActive.CurrentValue);
        }

        void OnLeaveError(string error)
        {
            _leaveRequestSent = false;
            LoaderScreenController.HideLoader(this);
            Debug.LogError(error);
        }

        void OnStartCountdown()
        {
            _animator.SetBool("isActive", false);
            _animator.SetInteger("ChallengeState", 0);

            State.OnNext(PvpState.Countdown);

            CommandsStreams.Main.OnNext(EVENT_START_PVP_TIMER);

            Debug.Log("Start countdown");
        }

        void OnPvpInfoUpdated()
        {
            var state = UserInfo.GetUserInfo().PvpInformation.State.CurrentValue;

            if (state == ServerSide.UserInfoComponents.PvpInfo.StateType.Start)
            {
                CommandsStreams.Main.OnNext("CloseButton.EventSetActive", false);
            }
        }
        
        void OnTick(TimeSpan timeLeft)
        {
            // A zero tick neither changes the digit nor plays the tick sound, but it can still
            // trigger the lockdown below.
            if (timeLeft != TimeSpan.Zero)
            {
                _pvpCountdownTimer.SetTime(timeLeft);

                CommandsStreams.Main.OnNext("SoundManager.EventSound", "OnSecondPassed");
            }

            // For example, ticks of 5, 4 and 3 seconds trigger this at 3: the coop button is
            // colorized, the buttons are locked, the internal views are hidden and the item info
            // popup is closed, once per search.
            if (timeLeft.TotalSeconds <= 3 && !_oneSecondSignalReceived)
            {
                _oneSecondSignalReceived = true;

                CommandsStreams.Main.OnNext("CoopColorizedButton.EventSetColorized", true);
                CommandsStreams.Main.OnNext("FightPrepareAnimatorController.EventLockButtons", true);
                CommandsStreams.Main.OnNext("FightPrepareConsumableButton.EventLockButton", true);
                _fightPrepareAnimator.HideInternalViews();
                UIManager.CloseScreen(ScreenType.ItemInfoPopup);
            }

            // Seconds is only the seconds part of the TimeSpan, so 75 seconds logs 15.
            Debug.Log("Tick " + timeLeft.Seconds);
        }

        void OnEndCountdown()
        {
            var userInfo = UserInfo.GetUserInfo();

            // The screen type goes into the cached splash context before that screen opens with
            // the context's default.
            userInfo.CachedSplashScreenContext.ScreenType = _screenType;
            UIManager.OpenScreen(_screenType, userInfo.CachedSplashScreenContext.CreateDefault());

            Debug.Log("End countdown");
        }
    }
}
