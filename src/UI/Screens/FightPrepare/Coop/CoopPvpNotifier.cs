/*
 * Shows a pop-up banner for incoming co-op and PvP invites and queues the ones that arrive while a
 * banner is visible or while showing is blocked. The component's enabled flag means "a banner is
 * showing", so Update only polls expiry then, moving to the next queued request or closing. Events
 * for opened and closed screens and for co-op state changes hide the banner, put the current
 * request back in the queue where needed and replay the queue later. A click either opens the PvP
 * screen or confirms the co-op invite with the server, which leads to MissionPrepare or to an
 * error notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using ResourceManagment;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens;
using UI.Screens.BaseMission;
using UI.Screens.Common;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.FightPrepare.Coop
{
    [RequireComponent(typeof(LegacyAnimator))]
    public class CoopPvpNotifier : MonoBehaviour
    {
        /// <summary>
        /// Listeners get an Action&lt;bool&gt; and may answer false to veto. The answers are ANDed,
        /// and with no answer the result stays true.
        /// </summary>
        public const string EVENT_CAN_SHOW_NOTIFY = "CoopPvpNotifier.EventCanShowNotify";

        [SerializeField]
        private Text _userName;
        [SerializeField]
        private List<ScreenType> _dontShowOnScreens = new List<ScreenType>();
        [SerializeField]
        private List<Image> _stars = new List<Image>();
        [SerializeField]
        private StarsSettings _starsSettings;
        
        private const string ENABLE_COOP_NOTIFICATION_ANIMATOR_TRIGGER = "Coop";
        private const string ENABLE_PVP_NOTIFICATION_ANIMATOR_TRIGGER  = "PvP";
        private const string ENABLE_PVP_CHALLENGE_NOTIFICATION_ANIMATOR_TRIGGER = "PvPChallenge";
        private const string DISABLE_NOTIFICATION_ANIMATOR_TRIGGER = "EndShow";

        private CompositeDisposable _subscriptions;
        private IInviteInfo _info;
        private LegacyAnimator _animator;
        /// <summary>
        /// A FIFO queue of waiting invites; a LinkedList lets a cancelled invite be removed by
        /// value from anywhere in it.
        /// </summary>
        private LinkedList<IInviteInfo> _requestsQueue = new LinkedList<IInviteInfo>();
        /// <summary>
        /// Kept apart from _info because a new invite can replace _info while the confirm command
        /// is still pending; the server callbacks read this field instead.
        /// </summary>
        private CoopInfo _confirmedCoopInfo;

        #region MonoBehaviour

        public void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
            // Starts hidden.
            _animator.SetTrigger(DISABLE_NOTIFICATION_ANIMATOR_TRIGGER);
        }

        public void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<PvpInfo>("esrvConnection.pvpInvite", OnPvpSearch),
                CommandsStreams.Main.Subscribe<CoopInfo>("esrvConnection.coopSearch", OnCoopSearch),
                CommandsStreams.Main.Subscribe<CoopInfo>("esrvConnection.coopCancel", OnCoopCancel),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnOpenedScreen),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnClosedScreen),
                CommandsStreams.Main.Subscribe<CoopController.CoopState>("CoopController.onStateChanged", OnCoopStateChanged)
            };

            // Stays disabled until ShowRequest, so Update never runs before _info is set.
            enabled = false;
        }

        private void OnClosedScreen(ScreenType screen)
        {
            // When a blocking screen closes and showing is allowed, the queue is replayed.
            if (CanShowNewNotification() && _dontShowOnScreens.Contains(screen))
            {
                ShowFirstAvailableRequest();
            }
        }

        private void OnOpenedScreen(ScreenType screen)
        {
            // If the newly opened screen is blocked, or showing is blocked, a visible and
            // unexpired request goes back to the end of the queue, behind any others, and the
            // banner hides.
            if (!CanShowNewNotification() || _dontShowOnScreens.Contains(screen))
            {
                if (enabled && _info != null && !IsRequestTimeouted(_info.ExpireTime))
                {
                    _requestsQueue.AddLast(_info);
                }
                Close();
            }
        }

        private void OnCoopStateChanged(CoopController.CoopState newState)
        {
            // Any co-op state other than None hides the banner without requeueing the request.
            var closeNotyfier = newState != CoopController.CoopState.None;
            if (closeNotyfier)
            {
                Close();
            }
        }

        public void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        #endregion
        #region Coop

        public void OnCoopSearch(CoopInfo info)
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            // The first check is whether the user holds the terror settings task. The second
            // requires the terror to be known and every fight's assets to be loaded.
            var result = userInfo.Tasks.Contains(storage.TerrorsSettings.Task);
            var hasAssets = storage.Terrors.ContainsKey(info.TerrorId) && storage.Terrors[info.TerrorId].Fights.All(AssetsLoader.HasAssets);

            // Because && binds tighter than ||, the invite is declined automatically when it lacks
            // companions or the task and the tutorial was not skipped, or when assets are missing.
            if ((userInfo.Companions.Count == 0 || !result) && !ConsoleManager.IsTutorialSkiped || !hasAssets)
            {
                var command = new CoopCancelInviteComand(info.UserId)
                {
                    OnSuccess = data => { },
                    OnError = Debug.LogError
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
                return;
            }
            // A visible banner or a block sends the invite to the queue.
            if (enabled || !CanShowNewNotification())
            {
                _requestsQueue.AddLast(info);
                return;
            }

            ShowRequest(info);
        }

        #endregion
        #region PvP

        private void OnPvpSearch(PvpInfo pvpInfo)
        {
             if (enabled || !CanShowNewNotification())
            {
                _requestsQueue.AddLast(pvpInfo);
                return;
            }

            ShowRequest(pvpInfo);
        }

        #endregion

        private bool CanShowNotification()
        {
            bool canShowNotify = true;
            // The answer is read right after OnNext returns, so only answers given during that
            // call count.
            CommandsStreams.Main.OnNext<Action<bool> >(EVENT_CAN_SHOW_NOTIFY, b => { canShowNotify &= b; });
            return canShowNotify;
        }
        
        private bool CanShowNewNotification()
        {
            if (!CanShowNotification())
            {
                return false;
            }
            
            var coopState = GetCoopState();
            var isInCoop = coopState != CoopController.CoopState.None;

            if (isInCoop)
            {
                return false;
            }

            bool canShowOnCurrentScreen = true;
            // With no reply, the current screen counts as allowed.
            CommandsStreams.Main.OnNext<Action<ScreenType> >("UIManager.getActiveScreen", screenType => { canShowOnCurrentScreen = !_dontShowOnScreens.Contains(screenType); });
            return canShowOnCurrentScreen;
        }

        private CoopController.CoopState GetCoopState()
        {
            var coopState = CoopController.CoopState.None;
            // With no reply, the state is taken as None.
            CommandsStreams.Main.OnNext<Action<CoopController.CoopState>>("CoopController.getCoopState", state => { coopState = state; });
            return coopState;
        }
        
        private void ShowRequest(IInviteInfo info)
        {
            _info = info;
            _userName.text = _info.InvitedUserName;
            
            // A PvpSizeId of -1 marks a co-op invite; any other value means PvP.
            var isCoop = info.PvpSizeId == -1;
            
            var userInfo = UserInfo.GetUserInfo();
            // PvP invites use the challenge trigger while the user's PvP challenge is active.
            var pvpLightTrigger = userInfo.PvpChallenge.IsActive.CurrentValue ? ENABLE_PVP_CHALLENGE_NOTIFICATION_ANIMATOR_TRIGGER : ENABLE_PVP_NOTIFICATION_ANIMATOR_TRIGGER;
            var trigger = isCoop ? ENABLE_COOP_NOTIFICATION_ANIMATOR_TRIGGER : pvpLightTrigger;
            _animator.SetTrigger(trigger);
            
            // Co-op shows the terror's complexity as stars; PvP shows none.
            SetStars(isCoop ? Storage.GetStorage().Terrors[_info.Id].Type.Complexity : 0);

            // Enabling starts the expiry polling in Update.
            enabled = true;
            
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", BaseScene.SoundManager.SoundingProcessE.CoopSearchingInvite, true);
        }

        private void SetStars(int complexity)
        {
            var starSprite = _starsSettings.GetSprite(complexity);

            for (var i = 0; i < _stars.Count; i ++)
            {
                // Only the first complexity images are shown. With complexity 2 and five images,
                // images 0 and 1 are active.
                _stars[i].gameObject.SetActive(i < complexity);
                _stars[i].sprite = starSprite;
            }
        }

        public void OnCoopCancel(CoopInfo info)
        {
            // The cancelled invite leaves the queue first, so it can never come back.
            _requestsQueue.Remove(info);
            if (info.Equals(_info))
            {
                // If the visible invite was cancelled and showing is allowed, the next valid
                // request replaces it, and the banner closes only when none is left. While showing
                // is blocked, the banner is left as it is.
                if (CanShowNewNotification() && !ShowFirstAvailableRequest())
                {
                    Close();
                }
            }
            else
            {
                _requestsQueue.Remove(info);
            }
        }

        private void Close()
        {
            _animator.SetTrigger(DISABLE_NOTIFICATION_ANIMATOR_TRIGGER);
            // Disabling stops Update's polling, but _info stays set.
            enabled = false;
            
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", BaseScene.SoundManager.SoundingProcessE.CoopSearchingInvite, false);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            if (_info == null)
                return;
            
            // PvP invites go to the PvP screen; co-op invites are confirmed with the server behind
            // a loader.
            if (_info.PvpSizeId != -1)
            {
                PvpScreenShower.Show(_info);
            }
            else
            {
                LoaderScreenController.ShowLoader(this);
                var coopInfo = _info as CoopInfo;
                _confirmedCoopInfo = coopInfo;
                // The invite's fight index is stored one lower, so an index of 3 is stored as 2.
                UserInfo.GetUserInfo().CurrentTerrorFightIndex = coopInfo.FightIndex - 1;
                var command = new CoopConfirmCommand(coopInfo)
                {
                    OnSuccess = OnStartCoop,
                    OnError = OnError
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            }

            // The banner hides in both branches at once, without waiting for the server.
            Close();
        }

        public void OnStartCoop(Dictionary<string, object> data)
        {
            LoaderScreenController.HideLoader(this);

            var coopInfo = _confirmedCoopInfo;
            var authServer = AuthServer.Get();
            var userInfo = authServer.UserInfo.CurrentValue;
            userInfo.CoopInformation.UpdateUser(coopInfo.User);
            var storage = Storage.GetStorage();
            var terror = storage.Terrors[coopInfo.TerrorId];
            var context = Utils.WrapToContext(userInfo, storage, terror, coopInfo);

            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", true);
            UIManager.OpenScreen(ScreenType.MissionPrepare, context, true);
        }

        public void OnError(string message)
        {
            LoaderScreenController.HideLoader(this);
            var coopInfo = _confirmedCoopInfo;
            // Every error shows the same message, naming the confirmed inviter.
            var text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotificationAnotherHelped").F(coopInfo.User.Name);
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(text), false);
        }

        public void Update()
        {
            // When the shown request expires, the next valid one is shown, or the banner closes if
            // none is left.
            if (IsRequestTimeouted(_info.ExpireTime) && !ShowFirstAvailableRequest())
            {
                Close();
            }
        }

        private bool ShowFirstAvailableRequest()
        {
            // Each request taken from the front is removed, whether it is shown or dropped as
            // expired, so expired entries drain until a live one is found.
            while (_requestsQueue.Count > 0)
            {
                var nextRequest = _requestsQueue.First.Value;
                var nextRequestTime = nextRequest.ExpireTime;
                _requestsQueue.RemoveFirst();
                if (!IsRequestTimeouted(nextRequestTime))
                {
                    ShowRequest(nextRequest);
                    return true;
                }
            }
            return false;
        }

        private bool IsRequestTimeouted(DateTime searchTime)
        {
            // A request counts as expired only when its time is strictly earlier than now.
            return searchTime < TimeManager.Get().Now;
        }
    }
}
