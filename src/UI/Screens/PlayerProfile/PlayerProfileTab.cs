/*
 * Fills the player profile panel each time it is enabled. It fetches the user and storage
 * singletons and binds name, VIP level, avatar, country, max health and the two skill rows to live
 * updates. From the best weapon and the current level's recommendations it writes DPS, health, psi
 * power and the damage type icon once per enable. Consumables are laid out in a pooled grid in
 * three ordered groups. Bindings are rebuilt on every enable and disposed on disable, so the panel
 * reacts to changes only while shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.FightLoadingPvp;
using UI.Screens.MissionRewards;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.PlayerProfile
{
    public class PlayerProfileTab : MonoBehaviour
    {
        private const string VIP_LEVEL_PHRASE_ID = "ProfileVIP";
        
        [SerializeField] private Text _name;
        [SerializeField] private Text _vipLevel;
        [SerializeField] private Image _country;
        [SerializeField] private Image _avatar;
        [SerializeField] private PlayerProfileValue _health;
        [SerializeField] private PlayerProfileValue _psiPower;
        [SerializeField] private PlayerProfileValue _dps;
        [SerializeField] private PlayerProfileSkillValue _mastery;
        [SerializeField] private PlayerProfileSkillValue _leadership;
        [SerializeField] private Image _dpsTypeIcon;
        [SerializeField] private RectTransform _consumableGrid;
        [SerializeField] private RewardSlotView _consumableItem;

        /// <summary>
        /// Created on the first enable from the prefab, under the grid, with a size argument of 10.
        /// It is kept across later enables rather than rebuilt.
        /// </summary>
        private MonoBehaviourPool<RewardSlotView> _consumableItemsPool;
        
        /// <summary>
        /// Holds every binding made in CreateSubscriptions, including the two skill rows, so
        /// DisposeSubscriptions tears them all down together.
        /// </summary>
        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;
        private Storage _storage;

        private void CreateSubscriptions()
        {
            // Earlier bindings are dropped first so that a repeated call never leaves two sets of
            // handlers writing to the same labels.
            DisposeSubscriptions();
            _subscriptions = new CompositeDisposable
            {
                _userInfo.Name.Subscribe(playerName => { _name.text = playerName; }),
                _userInfo.VipLevel.Subscribe(level => { _vipLevel.text = GeneratorUtils.GetPhrase(_storage, VIP_LEVEL_PHRASE_ID).F(level.ToString()); }),
                _userInfo.AvatarId.Subscribe(UpdateAvatar),
                _userInfo.Country.Subscribe(UpdateCountry),
                _userInfo.MaxHealth.Subscribe(UpdateHealth),
                _mastery.Init(_userInfo, _storage, "MASTERY"),
                _leadership.Init(_userInfo, _storage, "LEADERSHIP")
            };
        }

        /// <summary>
        /// Recomputes the health comparison for the user's current level, reading
        /// MaxHealth.CurrentValue instead of the pushed value. If no level entry matches, the row
        /// keeps its previous numbers.
        /// </summary>
        private void UpdateHealth(int newValue)
        {
            var level = _storage.Levels.FindValue(levels => levels.Level == _userInfo.Level.CurrentValue);
            if (level != null)
            {
                _health.Init(_userInfo.MaxHealth.CurrentValue, level.RecommendedSkills.HP);
            }
        }

        private void UpdateCountry(string country)
        {
            _country.sprite = FlagUtils.GetFlagSprite(country, Groups.Blue);
        }

        private void UpdateAvatar(int avatarId)
        {
            // Unknown avatar ids are skipped, which leaves the previous sprite in place.
            if (_storage.Avatars.ContainsKey(avatarId))
            {
                var avatar = _storage.Avatars[avatarId];
                _avatar.sprite = avatar.LoadSprite();
            }
        }

        private void DisposeSubscriptions()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnEnable()
        {
            if (_consumableItemsPool == null)
            {
                _consumableItemsPool = new MonoBehaviourPool<RewardSlotView>(_consumableItem, _consumableGrid, 10);
            }
            
            // Releases the pooled views from the previous visit before AddConsumableItems takes
            // new ones for the current items.
            _consumableItemsPool.ReleaseAll();
            // Both fields must be set before CreateSubscriptions runs, because its handlers read
            // them.
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            CreateSubscriptions();

            var level = _storage.Levels.FindValue(levels => levels.Level == _userInfo.Level.CurrentValue);
            var bestWeapon = _userInfo.GetBestWeapon();
            
            // Publishes the best weapon on the main command stream under the MenuUnit
            // change-weapon key.
            CommandsStreams.Main.OnNext("MenuUnit.changeWeapon", bestWeapon);
            // If there is no level entry for the current level, the DPS, health and psi rows are
            // left untouched, but the damage type icon below is still set.
            if (level != null)
            {
                _dps.Init(bestWeapon.GetDps(), level.RecommendedSkills.DPS);
                _health.Init(_userInfo.MaxHealth.CurrentValue, level.RecommendedSkills.HP);
                InitializePsiPower(level);
            }
            _dpsTypeIcon.sprite = bestWeapon.ItemWeapon.DamageType.LoadIconSprite();
            
            AddConsumableItems();
        }

        private void InitializePsiPower(Levels level)
        {
            // Hides the whole psi row when psi power is not enabled for the user.
            var shouldShowPsiPower = _userInfo.IsPsiPowerEnabled();
            _psiPower.gameObject.SetActive(shouldShowPsiPower);
            if (shouldShowPsiPower)
            {
                var psiPower = _userInfo.PsiPower.CurrentValue;
                // The shown value is the earned psi power plus the configured base. For example,
                // 15 earned plus a base of 10 shows 25 against the recommended PSIPOWER. With no
                // PSI_POWER parameter the base is 0.
                var basePsiPower = SkillsUtils.GetStartValue("PSI_POWER");
                _psiPower.Init(psiPower + basePsiPower, level.RecommendedSkills.PSIPOWER);
            }
        }
        
        private void AddConsumableItems()
        {
            var grenadeItems = _userInfo.Items.Where(item => item.Item.IsGrenade()).ToList();
            var medicItems = _userInfo.Items.Where(item => item.Item.IsMedicItem()).ToList();
            // Launchers and stasis grenades share the third group.
            var otherItems = _userInfo.Items.Where(item => item.Item.IsLauncher() || item.Item.IsStasisGrenade()).ToList();

            grenadeItems.Sort(SortByOrder);
            medicItems.Sort(SortByOrder);
            otherItems.Sort(SortByOrder);
            
            // Groups sit one after another by sibling index. With 2 grenades and 3 medic items,
            // the medic items take indexes 2 to 4 and the other items start at 5.
            AddItems(grenadeItems);
            AddItems(medicItems, grenadeItems.Count);
            AddItems(otherItems, grenadeItems.Count + medicItems.Count);
        }

        /// <summary>
        /// Sorts in descending order because b is compared to a. Orders 1, 5, 3 come out as 5, 3,
        /// 1.
        /// </summary>
        private static int SortByOrder(ItemInfo a, ItemInfo b)
        {
            return b.Item.Order.CompareTo(a.Item.Order);
        }
        
        private void AddItems(List<ItemInfo> grenades, int startSiblingIndex = 0)
        {
            for (var i = 0; i < grenades.Count; i++)
            {
                var grenade = grenades[i];
                var view = _consumableItemsPool.Take();
                var viewTransform = (RectTransform) view.transform;
                // The sibling index fixes each view's position in the grid, whatever order the
                // pool hands views out in.
                viewTransform.SetSiblingIndex(startSiblingIndex + i);
                view.Initialize(grenade.Count.CurrentValue, grenade.Item.LoadSprite(), grenade.Item);
            }
        }
        
        /// <summary>
        /// Marked UsedImplicitly because nothing in the code calls it directly. It opens the
        /// username popup.
        /// </summary>
        [UsedImplicitly]
        public void ShowEditNamePopup()
        {
            UIManager.OpenScreen(ScreenType.PopupSetUsername);
        }
        
        [UsedImplicitly]
        public void ShowAvatarsPopup()
        {
            UIManager.OpenScreen(ScreenType.PlayerAvatars);
        }
        
        private void OnDisable()
        {
            // Stops live updates while hidden; OnEnable rebuilds them.
            DisposeSubscriptions();
        }
    }
}
