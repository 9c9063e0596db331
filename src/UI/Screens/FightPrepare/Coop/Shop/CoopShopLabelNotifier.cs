/*
 * Toggles a "new" highlight on the coop store label by comparing two Unix timestamps kept in
 * PlayerPrefs: when the store screen was last seen and the store's latest known refresh time.
 * Opening or closing the CoopStore screen marks the store as seen just past the current
 * NextUpdate, and each NextUpdate change raises the stored refresh time. The label is Highlighted
 * when the seen time is not later than the refresh time. Each time State is set, it updates the
 * animator's isNew flag and is broadcast on EVENT_STATE_UPDATED, and other code can read the state
 * by sending a callback on EVENT_GET_STATE.
 */
using System;
using System.Runtime.CompilerServices;
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using ServerData;
using ServerSide;
using Yarx;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.FightPrepare.Coop.Shop
{
    public class CoopShopLabelNotifier : MonoBehaviour
    {
        public enum StateE
        {
            Normal = 1,
            Highlighted = 2,
        }

        public const string EVENT_GET_STATE = "CoopShopLabelNotifier.EventGetState";
        public const string EVENT_STATE_UPDATED = "CoopShopLabelNotifier.EventStateUpdated";

        private const string UPDATE_KEY = "CoopShopLabelNotifier.UpdateKey";
        private const string OPEN_KEY = "CoopShopLabelNotifier.OpenKey";

        private LegacyAnimator _animator;
        private StateE _state;
        private CompositeDisposable _subscriptions;
        private Storage _storage;

        private UserInfo _userInfo;
        private ServerSide.UserInfoComponents.Store.StoreController _storeController;

        private bool _screenActive;

        /// <summary>
        /// Write-only; readers get the value through EVENT_GET_STATE or the EVENT_STATE_UPDATED
        /// broadcast.
        /// </summary>
        public StateE State
        {
            set
            {
                _state = value;
                _animator.SetBool("isNew", _state == StateE.Highlighted);
                CommandsStreams.Main.OnNext(EVENT_STATE_UPDATED, _state);
            }
        }

        private void Awake()
        {
            _animator = GetComponent<LegacyAnimator>();
            _storage = Storage.GetStorage();
            _userInfo = UserInfo.GetUserInfo();
            _storeController = _userInfo.Stores.GetStore(_storage.EconomicSettings.CoopStore.Id);

            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened));
            _subscriptions.Add(_storeController.NextUpdate.Subscribe(OnNextUpdateChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<StateE>>(EVENT_GET_STATE, OnEventGetState));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed));
            UpdateState();
        }

        private void OnScreenClosed(ScreenType screen)
        {
            if (screen == ScreenType.CoopStore)
            {
                // The seen time is NextUpdate plus one second and the refresh time is one second
                // less, so seen is later and the label stays Normal until NextUpdate moves
                // forward.
                var time = (int) _storeController.NextUpdate.CurrentValue.AddSeconds(1).GetUnixTimeStampUtc();
                PlayerPrefs.SetInt(OPEN_KEY, time);
                PlayerPrefs.SetInt(UPDATE_KEY, time - 1);
                PlayerPrefs.Save();
                State = StateE.Normal;
            }
        }

        private void OnEnable()
        {
            _screenActive = false;
            UpdateState();
        }

        private void OnEventGetState(Action<StateE> callback)
        {
            callback.Invoke(_state);
        }

        /// <summary>
        /// If neither key is saved, both read as 0 and are equal, so the label starts Highlighted.
        /// For example, seen 1001 and refresh 1000 give Normal; if NextUpdate then becomes 2000,
        /// refresh 2000 is at least 1001 and the label turns Highlighted.
        /// </summary>
        private void UpdateState()
        {
            var timeOpenStore = PlayerPrefs.GetInt(OPEN_KEY, 0).CreateFromUnixTime();
            var timeUpdateStore = PlayerPrefs.GetInt(UPDATE_KEY, 0).CreateFromUnixTime();
            State = timeOpenStore <= timeUpdateStore ? StateE.Highlighted : StateE.Normal;
        }

        private void OnNextUpdateChanged(DateTime nextDateTime)
        {
            var oldTime = PlayerPrefs.GetInt(UPDATE_KEY, 0);
            // Max stops the stored refresh time from moving backwards when NextUpdate reports an
            // earlier time.
            PlayerPrefs.SetInt(UPDATE_KEY, Mathf.Max(oldTime, (int) nextDateTime.GetUnixTimeStampUtc()));
            if (_screenActive)
            {
                PlayerPrefs.SetInt(OPEN_KEY, oldTime + 1);
                State = StateE.Normal;
            }

            PlayerPrefs.Save();
            UpdateState();
        }

        private void OnScreenOpened(ScreenType screenType)
        {
            if (screenType != ScreenType.CoopStore)
            {
                return;
            }

            _screenActive = true;

            var time = (int) _storeController.NextUpdate.CurrentValue.AddSeconds(1).GetUnixTimeStampUtc();
            PlayerPrefs.SetInt(OPEN_KEY, time);
            PlayerPrefs.SetInt(UPDATE_KEY, time - 1);
            PlayerPrefs.Save();
            State = StateE.Normal;
            UpdateState();
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
