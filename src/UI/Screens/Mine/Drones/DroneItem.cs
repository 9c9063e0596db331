/*
 * One slot in the drone list. It shows the drone's small icon, its state through the animator's
 * State integer, any unload reward, and a live countdown while the drone is sent. DroneSelection
 * creates it with Initialize, pushes new info and states through UpdateInformation, and toggles
 * the highlight with Select and ResetSelection. Select also reports the slot id back through the
 * callback.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Mine.Drones
{
    public class DroneItem : MonoBehaviour
    {
        [SerializeField] private RectTransform  _pictureParent;
        [SerializeField] private Text           _time;
        [SerializeField] private Image          _rewardIcon;
        [SerializeField] private Text           _reward;
        [SerializeField] private Animator       _animator;

        /// <summary>
        /// Cached so OnEnable can reapply the highlight to the animator.
        /// </summary>
        private bool              _isSelected;
        private Action<int>       _selectionCallback;
        private DroneState        _droneState;
        private ServerSide.UserInfoComponents.DroneInfo _droneInfo;
        /// <summary>
        /// Compared by reference in UpdateDroneItem to avoid reloading the same icon.
        /// </summary>
        private DroneSettings     _droneSettings;
        private GameObject        _smallIcon;

        private bool IsSelected
        {
            set
            {
                _isSelected = value;
                _animator.SetBool("isSelected", value);
            }
        }

        public int DroneId { get; private set; }

        public void Initialize(
            int                     droneId,
            DroneState              droneState,
            [CanBeNull] ServerSide.UserInfoComponents.DroneInfo droneInfo,
            [NotNull] DroneSettings droneSettings,
            Action<int>             selectionCallback)
        {
            DroneId             = droneId;
            _selectionCallback  = selectionCallback;
            // Only the flag is cleared here; the animator's isSelected changes on the next Select,
            // ResetSelection or OnEnable.
            _isSelected         = false;
            UpdateDroneItem(droneSettings);
            UpdateInformation(droneInfo, droneState);
        }

        public void UpdateDroneItem(DroneSettings droneSettings)
        {
            // The check is by reference, so a new settings object always reloads the icon, even
            // when the icon path is the same.
            if (_droneSettings != droneSettings)
            {
                DroneIconLoader.LoadIcon(ref _smallIcon, _pictureParent, droneSettings.SmallIcon);
                _droneSettings = droneSettings;
            }
        }

        private void OnEnable()
        {
            // Reapplies the cached state, time and highlight whenever the item becomes active.
            UpdateInformation(_droneInfo, _droneState);
            IsSelected = _isSelected;
        }

        public void UpdateInformation([CanBeNull] ServerSide.UserInfoComponents.DroneInfo droneInfo, DroneState droneState)
        {
            _droneState = droneState;
            _droneInfo = droneInfo;
            ServerData.Storage storage = ServerData.Storage.GetStorage();
            // Most states pass their enum value straight to the animator; the cases below use the
            // fixed numbers 3, 4 and 6 instead.
            switch (droneState)
            {
                case DroneState.NotAvailableToBuy:
                {
                    _animator.SetInteger("State", 3);
                    break;
                }

                case DroneState.NeedUnloadingMine:
                {
                    // Without drone info, the State parameter is left unchanged for this case.
                    if (_droneInfo == null)
                        break;
                    _animator.SetInteger("State", 4);
                    _rewardIcon.sprite = ServerData.Money.GetMoneySprite(storage, _droneInfo.ResourceCode);
                    _reward.text = _droneInfo.ResourceCount.ToString();
                    break;
                }

                case DroneState.NeedUnloadingStash:
                {
                    if (_droneInfo == null || droneInfo.Rewards == null)
                        break;
                    // The reward list may have no money entry; the reward labels are then left as they are.
                    var moneyInfo = _droneInfo.Rewards.Items.FirstOrDefault(reward => reward is ServerSide.Responces.BonusMoneyInfo) as ServerSide.Responces.BonusMoneyInfo;
                    if (moneyInfo != null)
                    {
                        _rewardIcon.sprite = ServerData.Money.GetMoneySprite(storage, moneyInfo.MoneyType.Code);
                        _reward.text = moneyInfo.Value.ToString();
                    }
                    // State 6 is set even when no money entry was found.
                    _animator.SetInteger("State", 6);

                    break;
                }

                default:
                    _animator.SetInteger("State", (int)droneState);
                    break;
            }

            UpdateRemainingTimeLabel();
        }

        private void UpdateRemainingTimeLabel()
        {
            // Only sent drones show a countdown; in other states the label keeps its last text.
            if (_droneState == DroneState.Sended)
                _time.text = _droneInfo.GetRemainFlightTime();
        }

        private void Update()
        {
            UpdateRemainingTimeLabel();
        }

        public void Select()
        {
            IsSelected = true;
            _selectionCallback.SafeInvoke(DroneId);
        }

        public void ResetSelection()
        {
            IsSelected = false;
        }
    }
}
