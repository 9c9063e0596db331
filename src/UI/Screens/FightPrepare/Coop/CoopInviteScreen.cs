/*
 * Shows an incoming co-op invite with the inviter's name, flag, difficulty stars, ally reward and
 * a shrinking countdown bar, and lets the player accept or decline it. InitWithContext has to run
 * before the first Update, because it sets the invite, the start time and the expiry that Update
 * reads. Accepting closes the screen, shows a loader and sends a confirm command; the server's
 * reply either opens MissionPrepare or shows a notification. Declining, a matching remote cancel
 * and expiry all leave through "UIManager.back".
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.BaseMission;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.FightPrepare.Coop
{
    [UiScreen(Type = ScreenType.CoopInvite)]
    [RequireComponent(typeof(Animator))]
    public class CoopInviteScreen : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Publishing this event while the screen is enabled runs OnCancel, which declines the
        /// invite on the server and closes the screen.
        /// </summary>
        public const string EVENT_CANCEL = "CoopInviteScreen.eventCancel";
        [SerializeField]
        private Image _stars;
        [SerializeField]
        private Text _userName;
        [SerializeField]
        private Image _rewardPicture;
        [SerializeField]
        private Text _reward;
        [SerializeField]
        private Image _progressBar;
        [SerializeField]
        private Image _flag;
        [SerializeField]
        private StarsSettings _starsSettings;
        
        private CoopInfo _info;
        private DateTime _searchTime;
        private DateTime _startTime;
        private float _progressBarWidth;
        private CompositeDisposable _subscriptions;

        public void Awake()
        {
            // The full width is cached once, so the bar can later be sized as a fraction of it; a
            // value of 1 restores the full width.
            _progressBarWidth = _progressBar.rectTransform.rect.width;
        }

        private void OnEnable()
        {
            // Disposing before subscribing keeps a re-enabled screen from holding two sets of
            // handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CoopInfo>("esrvConnection.coopCancel", OnCancelCoop),
                CommandsStreams.Main.Subscribe(EVENT_CANCEL, OnCancel)
            };
            
            // Starts the searching sound here; OnDisable stops the same sound, so each pair of
            // enable and disable stays balanced.
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", BaseScene.SoundManager.SoundingProcessE.CoopSearchingScreen, true);
            gameObject.SetVisible();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            CommandsStreams.Main.OnNext("SoundManager.EventSoundingProcess", BaseScene.SoundManager.SoundingProcessE.CoopSearchingScreen, false);
        }

        private void OnCancelCoop(CoopInfo coopInfo)
        {
            // A cancel only closes the screen when it matches the invite shown here; cancels for
            // other invites are ignored.
            if (_info.Equals(coopInfo))
            {
                CommandsStreams.Main.OnNext("UIManager.back");
                var text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotificationCreatorRejected").F(_info.User.Name);

                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(text), false);
            }
        }

        public void InitWithContext(object context)
        {
            _info = context.GetFromContext<CoopInfo>();
            _userName.text = _info.User.Name;
            _flag.sprite = FlagUtils.GetFlagSprite(_info.User.Country, Groups.Blue);
            
            var storage = Storage.GetStorage();
            var terror = storage.Terrors[_info.TerrorId];
            var terrorType = terror.Type;

            // The countdown runs from the moment the screen opened, not from when the invite was
            // created, so the bar always starts full.
            _startTime = TimeManager.Get().Now;
            // SearchTime carries the expiry as Unix time.
            _searchTime = Utils.CreateFromUnixTime(_info.SearchTime.CurrentValue);

            SetStars(terrorType.Complexity);

            // The reward is the first money bonus whose money type code is 16. When there is none,
            // the icon is cleared and the text reads "+0".
            var bonus = terrorType.BonusWinAlly.Find(i => i.DataIsMoney() && i.DataAsMoney().Data.MoneyType.Code == 16);
            var data = bonus?.DataAsMoney().Data;
            _rewardPicture.sprite = data != null ? StorageAtlasExt.LoadBigIconSprite(data.MoneyType) : null;
            _reward.text = $"+{data?.Money ?? 0}";

            UpdateProgressBar(1);
        }

        public void OnConfirm()
        {
            // The loader is keyed to this component, so the HideLoader(this) calls in OnStartCoop
            // and OnError can match it.
            CommandsStreams.Main.OnNext("UIManager.back");
            LoaderScreenController.ShowLoader(this);

            var command = new CoopConfirmCommand(_info)
            {
                OnSuccess = OnStartCoop,
                OnError = OnError
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        public void OnCancel()
        {
            // Declining uses the inviter's user id. A success is ignored, an error is only logged,
            // and the screen closes without waiting for the reply.
            var command = new CoopCancelInviteComand(_info.UserId)
            {
                OnSuccess = data => { },
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
            CommandsStreams.Main.OnNext("UIManager.back");
        }

        public void OnStartCoop(Dictionary<string, object> data)
        {
            LoaderScreenController.HideLoader(this);

            var authServer = AuthServer.Get();
            var userInfo = authServer.UserInfo.CurrentValue;
            // The partner is recorded before MissionPrepare opens. Its context bundles the user
            // info, the storage, the terror and the invite.
            userInfo.CoopInformation.UpdateUser(_info.User);
            var storage = Storage.GetStorage();
            var terror = storage.Terrors[_info.TerrorId];
            var context = Utils.WrapToContext(userInfo, storage, terror, _info);

            CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", true);
            UIManager.OpenScreen(ScreenType.MissionPrepare, context, true);
        }

        public void OnError(string message)
        {
            LoaderScreenController.HideLoader(this);        
            // Every error shows the same message naming the inviter; the server message is not
            // used.
            var text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotificationAnotherHelped").F(_info.User.Name);
            UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(text), false);
        }

        private void SetStars(int count)
        {
            _stars.sprite = _starsSettings.GetSprite(count);
            // Scales the star image's horizontal anchor to count out of five, so 3 gives 0.6 and
            // crops the sprite to three of five stars.
            _stars.rectTransform.anchorMax = new Vector2(count / 5f, 0.5f);
        }

        public void Update()
        {
            var now = TimeManager.Get().Now;

            // Once the expiry passes, the screen closes and an expiry notice opens. The return
            // keeps a negative fraction from reaching the bar.
            if (_searchTime < now)
            {
                CommandsStreams.Main.OnNext("UIManager.back");
                
                var text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "NotificationExpiredTime");

                UIManager.OpenScreen(ScreenType.Notification, Utils.WrapToContext(text), false);
                
                return;
            }

            // The fraction is remaining time over total time. For example, with the screen opened
            // at 0 s, expiry at 60 s and now at 15 s, the value is 45/60 = 0.75, which is 75% of
            // the cached width.
            var value = (float)((_searchTime - now).TotalSeconds / (_searchTime - _startTime).TotalSeconds);
            UpdateProgressBar(value);
        }

        private void UpdateProgressBar(float value)
        {
            var rectTransform = _progressBar.rectTransform;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value * _progressBarWidth);
        }
    }
}
