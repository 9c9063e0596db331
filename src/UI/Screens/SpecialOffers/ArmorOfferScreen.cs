/*
 * Offer screen for an armor item built on ItemOfferScreen. SetItem fills the health comparison,
 * bonus skill, avatar, ability and kit rows from the offered item. InitWithContext points the
 * character camera at this screen's RawImage and asks the armor loader to show the offered armor
 * in a placeholder, and OnDisable resets the camera target. The ability and kit buttons open their
 * screens only when the item has an ability or belongs to a kit.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using UI.Screens.FightPrepare;

namespace UI.Screens.SpecialOffers
{
    [UiScreen(Type = ScreenType.ArmorOfferScreen)]
    public class ArmorOfferScreen : ItemOfferScreen
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private RectTransform _modelPlaceholder;
        [SerializeField, Space] private OfferStatCompare _healthCompare;
        [SerializeField, Space] private GameObject _bonusAvatarRoot;
        [SerializeField] private Image _avatarImage;
        [SerializeField, Space] private GameObject _bonusSkillRoot;
        [SerializeField] private Text _bonusSkillLabel;
        [SerializeField] private GameObject _abilityRow;

        [SerializeField] private GameObject _bundleRow;

        private ArmorInfo _armorInfo;
        private Item _item;

        protected override ScreenType ScreenType => ScreenType.ArmorOfferScreen;
        protected override IItemInfo ItemInfo => _armorInfo;

        protected override void SetItem(Item item)
        {
            _item = item;
            var userInfo = UserInfo.GetUserInfo();

            _armorInfo = new ArmorInfo(item.Storage, item, null);
            var armorMaxHealth = _armorInfo.Item.GetMaxSkillUpgrade("HP");
            
            // With HP set to upgrade level 0, GetSkillUpgrade gives the item's base HP. That value
            // is compared with the player's current armor health and with the HP at full upgrade.
            var upgradeData = new Dictionary<string, int>()
            {
                { "HP", 0 }
            };
            var maxHealth = _armorInfo.Item.GetSkillUpgrade("HP", upgradeData);
            
            // The last argument is the maximum level plus one, for example 4 becomes 5.
            _healthCompare.Init(userInfo.Armor.GetHealth(), maxHealth, armorMaxHealth,
                _armorInfo.Item.GetMaxLevel() + 1);

            InitBonusSkill(_bonusSkillRoot, _bonusSkillLabel, _armorInfo.Item);
            InitAvatar(_offerInfo, _bonusAvatarRoot, _avatarImage);
            InitItemAbility(item, _abilityRow);
            
            // The row is hidden when the item is in no kit, but its view is initialised either
            // way.
            _bundleRow.SetActive(item.IsIncludedInKit());
            _bundleRow.GetComponent<ItemKitRowView>().Init(item);
        }

        [UsedImplicitly]
        public void OnAbilityClick()
        {
            if (_item.Ability == null) return;
            UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_item));
        }

        [UsedImplicitly]
        public void OnKitClick()
        {
            if (!_item.IsIncludedInKit())
                return;
            UIManager.OpenScreen(ScreenType.ItemKit, Utils.WrapToContext(_item.GetKit()));
        }

        public override void InitWithContext(object context)
        {
            // The base runs first because _armorInfo, read below, is set in SetItem and must
            // already be set when base.InitWithContext returns.
            base.InitWithContext(context);
            CommandsStreams.Main.OnNext<RawImage, ScreenType>(FightPrepareCharacterView.EVENT_SET_CAMERA_TARGET, _rawImage, ScreenType);
            CommandsStreams.Main.OnNext<int, bool>(PlayerArmorLoader.EVENT_SHOW_ARMOR, _armorInfo.Id, false);
            CommandsStreams.Main.OnNext<RectTransform>(BotModelLoader.EVENT_SET_MODEL_PLACEHOLDER, _modelPlaceholder);
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext(FightPrepareCharacterView.EVENT_RESET_CAMERA_TARGET);
        }
    }
}
