/*
 * Shows the upgrade panel for the selected drone slot: current speed and capacity, the gain the
 * next level adds, its price, and an animator state that tells whether the upgrade is possible. It
 * rebuilds the panel when a drone is selected and when drone data arrives from the server, by
 * re-running OnSelectedDrone with the stored slot id. OnSelectedDrone finds the slot's level and
 * the definitions for that level and the next, then Initialize fills the view. OnUpgradeClick
 * sends the upgrade command for the stored slot.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;

namespace UI.Screens.Mine.Drones
{
    [UiScreen(Type = ScreenType.DroneUpgrade), RequireComponent(typeof(Animator))]
    public class DroneUpgradeScreen : MonoBehaviour
    {
        /// <summary>
        /// Integer animator parameter that takes DroneUpgradeState values.
        /// </summary>
        private const string ANIMATOR_STATE_KEY = "UpgradeState";

        [SerializeField]
        private GameObject _content;

        [SerializeField]
        private Text _title;

        [SerializeField]
        private RectTransform _pictureParent;

        [SerializeField]
        private Text _currentSpeed;

        [SerializeField]
        private Text _nextSpeed;

        [SerializeField]
        private Text _currentCapacity;

        [SerializeField]
        private Text _nextCapacity;

        [SerializeField]
        private Text _description;

        [SerializeField]
        private ContainerManager _priceContainer;

        private CompositeDisposable _subscriptions;
        private Animator _animator;
        /// <summary>
        /// Kept so that the server-update handler and OnUpgradeClick act on the last selected slot.
        /// </summary>
        private int _droneSlotId;
        /// <summary>
        /// Set by Initialize and read by OnUpgradeClick for the price.
        /// </summary>
        private Drone _nextDrone;
        private GameObject _icon;
        /// <summary>
        /// Watches the user's money against the next level's price and updates the animator state
        /// while the screen is enabled.
        /// </summary>
        private UserMoneyObserver _moneyObserver;


        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            // Subscriptions live only while the object is enabled. OnDisable releases them along
            // with the money observer.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int>("DroneScreenEvents.SelectedDrone", OnSelectedDrone),
                CommandsStreams.Main.Subscribe("DronesServerInformations.Updated",
                    () => OnSelectedDrone(_droneSlotId))
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        /// <summary>
        /// currentDrone is the definition at the slot's level, and nextDrone the one at the
        /// following level. A null nextDrone is shown as the maximum level.
        /// </summary>
        private void Initialize(Drone currentDrone, Drone nextDrone)
        {
            _nextDrone = nextDrone;
            var userInfo = UserInfo.GetUserInfo();
            _currentSpeed.text = currentDrone.GetModifiedSpeed().ToString();
            _currentCapacity.text = currentDrone.GetModifiedCapacity().ToString();

            _priceContainer.Clear();
            // Drops the observer from a previous selection so it cannot keep updating the animator
            // for an old price.
            Utils.DisposeAndSetNull(ref _moneyObserver);
            if (nextDrone != null)
            {
                _title.text = nextDrone.Title;
                DroneIconLoader.LoadIcon(ref _icon, _pictureParent, nextDrone.BigIconPrefab);
                // Sorted by money type order so the price items always appear in the same
                // sequence.
                var sortedMoney = nextDrone.Price.OrderBy(item => item.Data.MoneyType.Ord).ToList();
                var failedCondition = userInfo.GetFailedCondition(nextDrone.Restrictions);
                _priceContainer
                    .FillWithItems<Money, ResourceItem>(sortedMoney, (money, item) =>
                    {
                        // Every price item is shown as affordable or not depending only on the
                        // restriction check, not on the user's money.
                        item.Initialize(money.Data.MoneyType.Code, money.Data.Money, failedCondition == null);
                    });

                // Shows the gain rather than the new value: current speed 10 and next 14 display
                // as 4. Capacity is shown the same way.
                _nextSpeed.text =
                    (nextDrone.GetModifiedSpeed() - currentDrone.GetModifiedSpeed()).ToString();
                _nextCapacity.text =
                    (nextDrone.GetModifiedCapacity() - currentDrone.GetModifiedCapacity()).ToString();

                if (failedCondition != null)
                {
                    // The failed condition is cast to a technology restriction to name the
                    // required technology in the description.
                    var technology = (failedCondition.ConditionObject
                        as RestrictionType.Restriction.ConditionStruct.TechnologyRestriction).Technology;
                    _description.text = Utils.F(GeneratorUtils.GetPhrase(Storage.GetStorage(), "StorageReqTechtext"),
                        technology.Title);
                    _animator.SetInteger(ANIMATOR_STATE_KEY, (int) DroneUpgradeState.NotEnoughLaboratory);
                }
                else
                {
                    Utils.DisposeAndSetNull(ref _moneyObserver);
                    // The callback switches the animator between Available and NotEnoughMoney as
                    // the user's balance covers the sorted price or not.
                    _moneyObserver = new UserMoneyObserver(sortedMoney, isEnoughMoney =>
                    {
                        _animator.SetInteger(ANIMATOR_STATE_KEY, isEnoughMoney
                            ? (int) DroneUpgradeState.Available
                            : (int) DroneUpgradeState.NotEnoughMoney);
                    });
                    // Runs the check once right away so the animator state is correct before any
                    // money change.
                    _moneyObserver.Update();
                    _description.text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "DroneBlueTextLbl");
                }
            }
            else
            {
                _title.text = currentDrone.Title;
                DroneIconLoader.LoadIcon(ref _icon, _pictureParent, currentDrone.BigIconPrefab);
                _animator.SetInteger(ANIMATOR_STATE_KEY, (int) DroneUpgradeState.MaxDrone);
                _description.text = GeneratorUtils.GetPhrase(Storage.GetStorage(), "DroneMaxLevelLbl");
            }
        }

        [UsedImplicitly]
        public void OnUpgradeClick()
        {
            // Checks the price on the client before sending. If the user cannot pay, the click
            // does nothing.
            var prices = UserInfo.MoneyCount.CreateFromServerMoneyCounts(_nextDrone.Price);
            var userInfo = UserInfo.GetUserInfo();
            if (userInfo.CheckEnoughMoney(prices))
            {
                var updateCommand = new DroneUpgradeCommand(_droneSlotId)
                {
                    OnSuccess = data => { }, 
                    OnError = Debug.LogError
                };
                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", updateCommand);
            }
        }

        private void OnSelectedDrone(int droneId)
        {
            _droneSlotId = droneId;
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            // The panel content is hidden when the user owns no drone in this slot.
            var droneInfo = userInfo.Drones.DroneInfos.Find(info => info.Id == droneId);
            if (droneInfo != null)
            {
                _content.SetActive(true);
                var currentDrone = storage.Drones.FindValue(drone => drone.Level == droneInfo.Level);
                // Looks for the definition one level above the current one, to use as the upgrade
                // target.
                var nextDrone = storage.Drones.FindValue(drone => drone.Level == droneInfo.Level + 1);
                Initialize(currentDrone, nextDrone);
            }
            else
            {
                _content.SetActive(false);
            }
        }
    }
}
