/*
 * Shows a drone for the ad chest on the central base and hides it again, driving the animator's
 * isFree flag and a loading loop object together. While the component is enabled it listens for
 * base scene changes, chest updates and closed screens, and Update also polls the top screen each
 * frame. Each show path is guarded by its own one-time flag, so a given trigger shows the drone at
 * most once until ResetFlags runs at the end of the click flow. A click plays a video ad for the
 * chest, then a coroutine waits for the chest popups to close, opens the bank, hides the drone and
 * clears every flag. The animator's isFree value is the shared state: SetDroneState writes it and
 * GetDroneState reads it back.
 */
using System;
using System.Collections;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Bank;
using UnityEngine;
using Yarx;

namespace UI
{
    public class ChestDroneController : MonoBehaviour
    {
        /// <summary>
        /// Toggled in step with the isFree animator flag, so it is active exactly while the drone
        /// is shown.
        /// </summary>
        [SerializeField] private GameObject _loadingLoop;
        
        private static readonly int IsFree = Animator.StringToHash("isFree");

        private Animator _animator;
        private ChestInfo _chest;
        private Yarx.CompositeDisposable _subscriptions;

        /// <summary>
        /// Set by the first accepted click and cleared only by ResetFlags, so repeated taps cannot
        /// request another video ad while one flow is running.
        /// </summary>
        private bool _clickLocked;
        /// <summary>
        /// While true, CheckStateGone does nothing, so the chest becoming unavailable after the ad
        /// does not hide the drone before the bank flow finishes.
        /// </summary>
        private bool _waitingForChestToClose;
        
        /// <summary>
        /// Set the first time the scene becomes Center, and CheckState does nothing until then.
        /// </summary>
        private bool _triedShowOnGameStart;
        
        /// <summary>
        /// Each of these three flags allows one show for its trigger: being on the base screen
        /// (CheckState), closing the globe screen, and switching to the central base.
        /// </summary>
        private bool _shownWhenWasOnBase;
        private bool _shownWhenSwitchedToBaseFromGlobe;
        private bool _shownWhenSwitchedToCentralBase;

        /// <summary>
        /// Caches the Animator lazily, and fetches it again whenever the cached reference tests
        /// false under Unity's object check.
        /// </summary>
        private Animator Animator => _animator = _animator ? _animator : GetComponent<Animator>();

        private void OnEnable()
        {
            // Created on every enable and disposed in OnDisable, so the handlers run only while
            // the component is enabled.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<BottomConroller.BaseSceneType, BottomConroller.BaseSceneType>("BottomConroller.BaseSceneLoaded", OnBaseSceneChanged),
                CommandsStreams.Main.Subscribe("UserChests.OnChestsUpdated", CheckStateGone),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
            };
            // The chest is resolved on every enable. If the user has no chest with the ad chest
            // id, _chest stays null and OnBaseSceneChanged, OnScreenClosed and CheckStateGone
            // guard against that.
            var storageChest = Storage.GetStorage().EconomicSettings.AdvChestId;
            var userInfo = UserInfo.GetUserInfo();
            _chest = userInfo.Chests.Chests.Find(ch => ch.Chest.Id == storageChest.Id);
        }
        
        /// <summary>
        /// Acts only in the Center scene with a known chest. Closing the globe screen uses its own
        /// flag, while closing any other screen uses the central-base flag that OnBaseSceneChanged
        /// also sets, so those two paths together show the drone once.
        /// </summary>
        private void OnScreenClosed(ScreenType screen)
        {
            var currentScene = BottomConroller.GetCurrentScene();
            if (currentScene != BottomConroller.BaseSceneType.Center || _chest == null) return;
            
            if (screen == ScreenType.GlobeScreen && !_shownWhenSwitchedToBaseFromGlobe)
            {
                if (_chest.IsAvailable && !GetDroneState())
                {
                    _shownWhenSwitchedToBaseFromGlobe = true;
                    SetDroneState(true);
                }
            }
            else if (!_shownWhenSwitchedToCentralBase)
            {
                if (_chest.IsAvailable && !GetDroneState())
                {
                    _shownWhenSwitchedToCentralBase = true;
                    SetDroneState(true);
                }
            }
        }

        private void Update()
        {
            CheckState();
        }
        
        /// <summary>
        /// Polled every frame: once the start-up attempt has happened and Base is the top screen in
        /// the Center scene, the drone is shown once if the chest is available and not already
        /// shown.
        /// </summary>
        private void CheckState()
        {
            var topScreen = UIManager.GetTopScreen();
            if (topScreen != ScreenType.Base || !_triedShowOnGameStart) return;
            
            var currentScene = BottomConroller.GetCurrentScene();
            if (currentScene == BottomConroller.BaseSceneType.Center)
            {
                if (!_shownWhenWasOnBase && _chest.IsAvailable && !GetDroneState())
                {
                    _shownWhenWasOnBase = true;
                    SetDroneState(true);
                }
            }
        }

        /// <summary>
        /// Runs on chest updates and only ever hides the drone, when the chest has stopped being
        /// available.
        /// </summary>
        private void CheckStateGone()
        {
            if (_waitingForChestToClose || _chest == null) return;
            if (!_chest.IsAvailable && GetDroneState())
            {
                SetDroneState(false);
            }
        }
        
        /// <summary>
        /// The first arrival at Center sets the drone directly from availability, which can also
        /// hide it. Later arrivals show it once, but only when the previous scene was known, so an
        /// arrival from Unknown is ignored.
        /// </summary>
        private void OnBaseSceneChanged(BottomConroller.BaseSceneType previous, BottomConroller.BaseSceneType actual)
        {
            if (_chest == null) return;

            if (actual == BottomConroller.BaseSceneType.Center)
            {
                if (!_triedShowOnGameStart)
                {
                    _triedShowOnGameStart = true;
                    SetDroneState(_chest.IsAvailable);
                }
                else if (!_shownWhenSwitchedToCentralBase && previous != BottomConroller.BaseSceneType.Unknown)
                {
                    if (_chest.IsAvailable)
                    {
                        _shownWhenSwitchedToCentralBase = true;
                        SetDroneState(true);
                    }
                }
            }
        }

        /// <summary>
        /// Both outputs change together. GetDroneState reads the animator flag, so it reports
        /// whatever was last set here.
        /// </summary>
        private void SetDroneState(bool userChestIsAvailable)
        {
            Animator.SetBool(IsFree, userChestIsAvailable);
            _loadingLoop.gameObject.SetActive(userChestIsAvailable);
        }
	    
        private bool GetDroneState()
        {
            return Animator.GetBool(IsFree);
        }

        [UsedImplicitlyAttribute]
        public void OnClick()
        {
            // Both guards return before any state changes, so a rejected click leaves every flag
            // as it was.
            if (_clickLocked) return;
            if (!_chest.IsAvailable) return;

            _clickLocked = true;
            _waitingForChestToClose = true;
            // The coroutine starts only when the video controller invokes this callback, and the
            // drone stays locked until the bank flow completes.
            Singleton<VideoAdController>.Instance.ShowVideo(_chest, () => { StartCoroutine(WaitForChestToClose()); });
        }

        /// <summary>
        /// Waits while any chest or resource popup is open, then opens the bank.
        /// Only after that flow is the drone hidden and every one-time flag cleared, so the drone
        /// can appear again later.
        /// </summary>
        private IEnumerator WaitForChestToClose()
        {
            var chestScreens = new[] {ScreenType.ChestScreen, ScreenType.GetResourcePopup};
            // Polls once per frame until none of the opened screens is a chest screen or a
            // resource popup.
            while (UIManager.GetOpenedScreens().Exists(screenType => Array.Exists(chestScreens,
                chestScreen => chestScreen == screenType)))
            {
                yield return null;
            }

            // The bank is closed first so FlowScreen opens it fresh.
            UIManager.CloseScreen(ScreenType.Bank);
            // The drone is hidden and the flags reset only in this completion callback, so until
            // then clicks stay locked and CheckStateGone stays suppressed.
            UIManager.FlowScreen(ScreenType.Bank, new object(), false, () =>
            {
                SetDroneState(false);
                ResetFlags();
            });
        }

        private void ResetFlags()
        {
            _shownWhenWasOnBase = false;
            _shownWhenSwitchedToCentralBase = false;
            _shownWhenSwitchedToBaseFromGlobe = false;
            _clickLocked = false;
            _waitingForChestToClose = false;
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
