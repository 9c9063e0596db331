/*
 * Lists the user's weapons in a virtual list filtered by the selected weapon-kind tab, and shows
 * each row's stats against the best values among the filtered weapons. Selecting a tab rebuilds
 * the filtered list and the per-stat maxima, installs a new adapter and scrolls to the top.
 * UpdateItem then reads those maxima for each visible row. While enabled, the screen listens for
 * weapon selection and opens the upgrade screen with the chosen weapon and the current filtered
 * list. WeaponUtils finds weapons with a reached but unclaimed bonus and reads a weapon kind's
 * experience currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile.Weapons;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.Assertions;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.WeaponUpgrade
{
    [UiScreen(Type = ScreenType.WeaponUpgradeSelect)]
    public class WeaponUpgradeSelectScreen : VirtualList, IInitWithContext
    {
        #region Unity

        [SerializeField] private Tab[] _tabs;

        private CompositeDisposable _subscriptions;

        private UserInfo _userInfo;

        #endregion

        #region State

        /// <summary>
        /// Highest value per stat name across the filtered weapons. Reload time is stored inverted,
        /// so its maximum is the shortest reload.
        /// </summary>
        private readonly Dictionary<string, float> _maxWeaponStats = new Dictionary<string, float>();

        private readonly WeaponUpdradeItemAnimatorSateController _itemAnimatorSateController =
            new WeaponUpdradeItemAnimatorSateController();

        private Tab _selectedTab;

        /// <summary>
        /// Kept across disable and enable so OnEnable can restore the tab. SelectTab compares
        /// against it so the switch sound plays only when the tab changes.
        /// </summary>
        private GameObject _lastSelectedTab;

        private List<WeaponInfo> _filteredItems;

        #endregion

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.Main.Subscribe<WeaponInfo>("WeaponIcon.EventSelectWeapon",
                OnSelectWeapon));

            var authServer = AuthServer.Get();
            // UpdateContent reads weapons from this snapshot, so it must be set before any
            // SelectTab call.
            _userInfo = authServer.UserInfo.CurrentValue;

            // Null on the first enable because Start has not run yet; Start then selects the first
            // tab.
            if (_lastSelectedTab)
            {
                SelectTab(_lastSelectedTab);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Start()
        {
            // At least one tab must be configured, or indexing the empty array throws here.
            _lastSelectedTab = _tabs[0].TabButtonAnimator.gameObject;
            SelectTab(_lastSelectedTab);
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            var wData = (WeaponAdapter.WeaponData) data;
            var weaponInfo = wData.Info;

            var upgradeItemAnimator = go.GetComponent<Animator>();

            var selectItem = go.GetComponent<WeaponSelectItem>();
            selectItem.UpdateStats(weaponInfo, _maxWeaponStats);
            _itemAnimatorSateController.UpdateState(_userInfo, weaponInfo, upgradeItemAnimator);
        }

        #region Action Handlers

        private void OnSelectWeapon(WeaponInfo info)
        {
            var context = Assets.Scripts.Common.Utils.WrapToContext(info, _filteredItems);
            UIManager.OpenScreen(ScreenType.WeaponUpgrade, context, true);
        }

        #endregion

        #region API

        public void SelectTab(GameObject selectedTab)
        {
            foreach (var tab in _tabs)
            {
                var isSelected = tab.TabButtonAnimator.gameObject == selectedTab;
                tab.TabButtonAnimator.SetBool("isPressed", isSelected);

                if (isSelected)
                {
                    _selectedTab = tab;
                }
            }

            UpdateContent();

            // Checked before _lastSelectedTab is updated, so reselecting the same tab, as Start
            // and OnEnable do, plays no sound.
            if (_lastSelectedTab != selectedTab)
            {
                CommandsStreams.Main.OnNext<SoundManager.ActionE>("SoundManager.EventSoundAction",
                    SoundManager.ActionE.WeaponUpgradeTabSwitch);
            }

            _lastSelectedTab = selectedTab;
        }

        #endregion

        #region Misc

        private void UpdateContent()
        {
            var allWeapons = _userInfo.AllWeapons.ToList();

            // A tab whose kind is WeaponKinds.None shows every weapon.
            _filteredItems = allWeapons.FindAll(info =>
                _selectedTab.WeaponKind == WeaponKinds.None ||
                info.ItemWeapon.Kind.Type == _selectedTab.WeaponKind);

            var maxStatNamesForList = new[]
                {"WEAPON_SCATTER", "WEAPON_FIRE_RATE", "WEAPON_AMMO", "WEAPON_RELOAD_TIME", "WEAPON_CRIT_CHANCE"};

            _maxWeaponStats.Clear();
            foreach (var weapon in _filteredItems)
            {
                foreach (var maxStatName in maxStatNamesForList)
                {
                    // float.MinValue is the fallback for a stat not yet seen, so Mathf.Max takes
                    // the first weapon's value.
                    var oldValue = _maxWeaponStats.GetValueAlways(maxStatName, float.MinValue);
                    var newValue = weapon.GetStatValue(maxStatName);

                    if (maxStatName == "WEAPON_RELOAD_TIME")
                    {
                        // Example: reload times 2 and 4 become 0.5 and 0.25, so the stored maximum
                        // 0.5 belongs to the faster reload.
                        newValue = 1f / newValue;
                    }

                    _maxWeaponStats[maxStatName] = Mathf.Max(oldValue, newValue);
                }
            }

            // Every tab change replaces the adapter and jumps back to the first item.
            var adapter = new WeaponAdapter(_filteredItems.ConvertAll(info => new WeaponAdapter.WeaponData(info)));
            SetAdapter(adapter);
            SetPosition(0);
        }

        public void InitWithContext(object context)
        {
            // Re-runs Start, which resets the selection to the first tab whatever the context
            // holds.
            Start();
        }

        [Serializable]
        public class Tab
        {
            public WeaponKinds WeaponKind;
            public Animator TabButtonAnimator;
        }

        #endregion
    }

    public static class WeaponUtils
    {
        public static List<WeaponInfo> GetSortedWeaponsWithAvailableBonus()
        {
            var userInfo = UserInfo.GetUserInfo();

            var filtered = new List<WeaponInfo>();
            foreach (var info in userInfo.AllWeapons)
            {
                var bonuses = info.ItemWeapon.Bonuses;
                for (int i = 0; i < bonuses.Count; i++)
                {
                    var bonus = bonuses[i];
                    // A bonus counts when weapon experience has reached its threshold and its
                    // status is not yet received. Status indices are 1-based, hence i + 1.
                    var exceeded = bonus.Exp <= info.Data.WeaponExperience.CurrentValue;
                    var received = info.Data.WeaponBonusStatuses.GetWeaponBonusStatus(i + 1).CurrentValue;

                    if (!received && exceeded)
                    {
                        filtered.Add(info);
                        // Stops at the first qualifying bonus, so each weapon is added at most
                        // once.
                        break;
                    }
                }
            }

            // Sorts using WeaponInfo's default comparison.
            filtered.Sort();

            return filtered;
        }

        public static int GetWeaponExp(WeaponKinds weaponKinds)
        {
            var expCode = AdminInfo.GetWeaponExpMoneyCode(weaponKinds);

            var userInfo = UserInfo.GetUserInfo();
            // Money entries are matched by the decimal string of the currency enum's integer
            // value.
            var result = userInfo.Money.Find(item => item.Code == ((int) expCode).ToString()).Count.CurrentValue;

            return result;
        }
    }
}
