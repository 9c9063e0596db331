/*
 * Armor upgrade screen. InitWithContext looks up the equipped armor, points the character camera
 * event at this screen's RawImage, shows the armor model and fills the list sorted by item order.
 * Picking an item sends an equip command to the server. When the equipped armor ID changes or
 * money updates, UpdateArmorView refreshes the widgets and the animator's upgrade state. The money
 * subscription lives from OnEnable to OnDisable, and the armor-ID one from InitWithContext to
 * OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UI.Screens.SpecialOffers;
using UI.Screens.WeaponUpgrade;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.ArmorUpgrade
{
    [UiScreen(Type = ScreenType.ArmorUpgrade)]
    public class ArmorUpgradeScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private RawImage _rawImage;
        [Header("Properties")]
        [SerializeField] private UpgradeSkillInfo _hpInfo;
        [SerializeField] private ItemInfoWidget _itemInfo;
        [SerializeField] private UpgradeItemWidget _upgradeItemInfo;
        [SerializeField] private ItemAbilityRowView _abilityRowView;
        [SerializeField] private RectTransform _characterPlaceholder;
        [SerializeField] private PlayerProfileList _profileList;
        
        private CompositeDisposable _subscriptions;
        private CompositeDisposable _upgradeSubscriptions;
        
        private Animator _animator;
        
        private UserInfo _userInfo;
        private List<ArmorInfo> _armorItems;
        private int _currentArmorIndex;

        private bool _isPreviewMode;
        /// <summary>
        /// Armor currently shown; UpdateArmorView compares the newly equipped armor against it to
        /// decide whether to re-send the model events.
        /// </summary>
        private ArmorInfo _lastSelectedItem;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable()
        {
            _isPreviewMode = false;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UserInfo.MoneyUpdated", UpdateArmorView),
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _upgradeSubscriptions);
            // Sends the camera reset event, which pairs with the set-target event sent in
            // InitWithContext.
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
        }

        public void InitWithContext(object context)
        {
            _userInfo = UserInfo.GetUserInfo();

            // The equipped armor ID must match an entry in Armors; otherwise Find returns null and
            // the next call fails.
            _lastSelectedItem = _userInfo.Armors.Find(armor => armor.Id == _userInfo.ArmorId.CurrentValue);
            // Marks the equipped armor as shown; NewArmorIndicator reads IsShownInUpgradeScreen
            // for its badge.
            _lastSelectedItem.MarkAsShownInUpgradeScreen();
            
            CommandsStreams.Main.OnNext<RawImage, ScreenType>("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.ArmorUpgrade);
            CommandsStreams.Main.OnNext("PlayerArmorLoader.EventShowArmor", _lastSelectedItem.Id, true);
            CommandsStreams.Main.OnNext<RectTransform>("BotModelLoader.SetModelPlaceholder", _characterPlaceholder);

            // Armors are cast to IItemInfo for the list adapter and ordered by Item.Order; OrderBy
            // is stable, so armors with equal order keep their original sequence.
            List<IItemInfo> sortedArmors = _userInfo.Armors.Select(armor => (IItemInfo) armor).OrderBy(armor => armor.Item.Order).ToList();
            _profileList.gameObject.SetActive(true);
            _profileList.Initialize(new ProfileListItemAdapter(sortedArmors), _lastSelectedItem, SendEquipCommand);
            _profileList.JumpToItemCenter(0);

            // Disposing first keeps a repeated InitWithContext from leaving a second armor-ID
            // subscription alive.
            Utils.DisposeAndSetNull(ref _upgradeSubscriptions);
            _upgradeSubscriptions = new CompositeDisposable
            {
                _userInfo.ArmorId.Subscribe(armor => { UpdateArmorView(); })
            };
        }

        [UsedImplicitly]
        public void OnAbilityClick()
        {
            ArmorInfo currentArmor = _userInfo.Armors.Find(armor => armor.Id == _userInfo.ArmorId.CurrentValue);
            // Nothing opens when no armor is equipped or the armor has no ability.
            if (currentArmor == null || currentArmor.Item.Ability == null)
                return;
            UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(currentArmor.Item), false);
        }

        private void UpdateArmorView()
        {   
            ArmorInfo prevLastSelectedItem = _lastSelectedItem;
            _lastSelectedItem = _userInfo.Armors.Find(armor => armor.Id == _userInfo.ArmorId.CurrentValue);
            _lastSelectedItem.MarkAsShownInUpgradeScreen();  
            _upgradeItemInfo.Init(_lastSelectedItem, "LEVEL");
            _itemInfo.Initialize(_lastSelectedItem);
            _hpInfo.Initialize(_lastSelectedItem, "HP");

            _abilityRowView.Init(_lastSelectedItem.Item);

            // UpgradeState is 2 when fully upgraded, otherwise 0 if the player can pay the upgrade
            // price and 3 if not; e.g. an armor that is not maxed, with too few resources, sets 3.
            _animator.SetInteger("UpgradeState", _lastSelectedItem.IsFullyUpgraded()
                ? 2
                : (_userInfo.HasEnoughResources(_lastSelectedItem.UpgradePrice) ? 0 : 3));

            // This is a reference comparison: the model and placeholder are re-sent only when a
            // different ArmorInfo is now equipped, not on a money update for the same armor.
            if (prevLastSelectedItem != _lastSelectedItem)
            {
                CommandsStreams.Main.OnNext("PlayerArmorLoader.EventShowArmor", _lastSelectedItem.Id, true);
                CommandsStreams.Main.OnNext<RectTransform>("BotModelLoader.SetModelPlaceholder", _characterPlaceholder);
            }
        }

        /// <summary>
        /// Success has an empty handler and errors are only logged.
        /// </summary>
        private void SendEquipCommand(IItemInfo item)
        {
            var command = new ItemSetCommand(item.Id)
            {
                OnSuccess = data => {},
                OnError = Debug.LogError
            };
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
    }
}
