/*
 * Offer screen for a companion item. SetItem compares the player's current companion with the
 * offered one for DPS and health, shows the first common skill as a permanent benefit, and fills
 * the avatar and ability rows. InitWithContext sets the camera target and loads the companion
 * model into the placeholder. It also plays the offer dialog if the player has not completed it,
 * and the dialog button replays it regardless.
 */
using System.Linq;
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
    [UiScreen(Type = ScreenType.CompanionOfferScreen)]
    public class CompanionOfferScreen : ItemOfferScreen
    {
        [SerializeField] private RawImage _rawImage;
        [SerializeField, Space] private RectTransform _modelPlaceholder;
        [SerializeField, Space] private OfferDpsCompare _dpsCompare;
        [SerializeField] private OfferStatCompare _healthCompare;
        [SerializeField, Space] private GameObject _permanentBenefitRoot;
        [SerializeField] private Text _permanentBenefitLabel;
        [SerializeField, Space] private GameObject _bonusAvatarRoot;
        [SerializeField] private Image _avatarImage;
        [SerializeField, Space] private GameObject _abilityRow;

        private CompanionInfo _companionInfo;
        private Item _item;

        protected override ScreenType ScreenType => ScreenType.CompanionOfferScreen;
        protected override IItemInfo ItemInfo => _companionInfo;

        protected override void SetItem(Item item)
        {
            _item = item;
            _companionInfo = new CompanionInfo(_item);
            var userInfo = UserInfo.GetUserInfo();
            var userCompanion = userInfo.Companion;

            _dpsCompare.InitWithCompanion(userCompanion, _companionInfo);
            // A player without a companion compares from 0 health.
            var haveHealth = userCompanion != null ? userCompanion.GetHealth() : 0;
            var maxCompanionHealth = _companionInfo.Item.GetMaxSkillUpgrade("HP");
            // Compares against the offered companion's health and its full-upgrade HP; the level
            // argument is the maximum level plus one.
            _healthCompare.Init(haveHealth, _companionInfo.GetHealth(), maxCompanionHealth,
                _companionInfo.Item.GetMaxLevel() + 1);

            // On an empty collection FirstOrDefault gives a default pair whose Key is null, which
            // hides the benefit row and skips the label.
            var buff = _companionInfo.Item.CommonSkills.FirstOrDefault();

            _permanentBenefitRoot.SetActive(buff.Key != null);

            if (buff.Key != null)
            {
                _permanentBenefitLabel.text = BenefitHelper.GetSkillPhrase(buff.Key.Code, buff.Value, _item.Storage);
            }

            InitAvatar(_offerInfo, _bonusAvatarRoot, _avatarImage);
            InitItemAbility(_item, _abilityRow);
        }
        
        [UsedImplicitly]
        public void OnAbilityClick()
        {
            if (_item.Ability == null) return;
            UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_item));
        }
        
        public override void InitWithContext(object context)
        {
            // The base runs first because _companionInfo, passed to the model loader, is set in
            // SetItem.
            base.InitWithContext(context);
            CommandsStreams.Main.OnNext<RawImage, ScreenType>(FightPrepareCharacterView.EVENT_SET_CAMERA_TARGET, _rawImage, ScreenType);
            CommandsStreams.Main.OnNext(CompanionModelLoader.EVENT_LOAD_COMPANION_MODEL, _companionInfo);
            CommandsStreams.Main.OnNext<RectTransform>(BotModelLoader.EVENT_SET_MODEL_PLACEHOLDER, _modelPlaceholder);

            StartDialog(false);
        }

        private void OnDisable()
        {
            CommandsStreams.Main.OnNext(FightPrepareCharacterView.EVENT_RESET_CAMERA_TARGET);
        }

        [UsedImplicitly]
        public void OnDialogClick()
        {
            StartDialog(true);
        }

        /// <summary>
        /// Nothing opens when the offer has no dialog. When showCompleted is false, nothing opens
        /// either if the player has already completed that dialog.
        /// </summary>
        private void StartDialog(bool showCompleted)
        {
            var userInfo = UserInfo.GetUserInfo();

            var dialog = _offerInfo.StorageOffer.Dialog;
            if (dialog == null)
            {
                return;
            }

            if (!showCompleted && userInfo.CompletedDialogs.IsCompleted(dialog.Id))
            {
                return;
            }

            UIManager.OpenScreen(ScreenType.Dialog, Utils.WrapToContext(dialog), true);
        }
    }
}
