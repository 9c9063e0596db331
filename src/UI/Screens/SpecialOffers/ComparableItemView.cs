/*
 * Fills an item comparison card from an IItemInfo with the two name parts, a picture, a quality
 * panel, start and max values, and an icon on every skill image. Initialize keeps the item so that
 * the ability click handler can later open the ability screen for it. Both the value label and the
 * icons follow the same armor test: armor shows HP with the health skill icon, and any other item
 * shows DPS with a damage-type icon.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.SpecialOffers
{
    public class ComparableItemView : MonoBehaviour
    {
        [SerializeField] private OfferImage _image;
        [SerializeField] private ItemQualityPanel _qualityPanel;
        [SerializeField] private Text _firstTitlePart;
        [SerializeField] private Text _secondTitlePart;
        [SerializeField] private Text _startValue;
        [SerializeField] private Text _maxValue;
        [SerializeField] private Text _valueName;
        [SerializeField] private Image[] _skillsIcon;
        [SerializeField] private ItemAbilityRowView _itemAbility;

        /// <summary>
        /// Set by Initialize and null until then, which OnAbilityClick checks for.
        /// </summary>
        private Item _item;

        public void Initialize(IItemInfo itemInfo)
        {
            _item = itemInfo.Item;

            _firstTitlePart.text = itemInfo.Item.FirstName;
            _secondTitlePart.text = itemInfo.Item.SecondName;
            _image.Init(itemInfo.Item);
            _qualityPanel.Init(itemInfo);

            _startValue.text = itemInfo.GetDpsOnGrade().ToString();
            _maxValue.text = itemInfo.GetParamMaxValue().ToString();
            _valueName.text = itemInfo.Item.IsArmor() ? "HP" : "DPS";
            // Every skill image gets the same sprite, though GetIcon runs again for each image.
            foreach (var icon in _skillsIcon)
                icon.sprite = GetIcon(itemInfo);

            _itemAbility.SetShouldWaitEventToLoad(true);
            _itemAbility.Init(itemInfo.Item);
        }

        private Sprite GetIcon(IItemInfo itemInfo)
        {
            return itemInfo.Item.IsArmor() ? GetHealthIcon() : GetDpsIcon(itemInfo);
        }

        private Sprite GetDpsIcon(IItemInfo itemInfo)
        {
            if (itemInfo.Item.IsWeapon())
                return StorageAtlasExt.LoadIconSprite(itemInfo.Item.TypeAsWeapon().DamageType);

            if (itemInfo.Item.IsCompanion())
                return StorageAtlasExt.LoadIconSprite(itemInfo.Item.TypeAsCompanion().DamageType);

            // An item that is neither armor, weapon nor companion gets a null sprite on its skill
            // images.
            return null;
        }

        private Sprite GetHealthIcon()
        {
            var storage = Storage.GetStorage();
            // First throws InvalidOperationException when no skill has the code "HP".
            var healthSkill = storage.Skills.Values.First(skill => skill.Code == "HP");
            return StorageAtlasExt.LoadIconSprite(healthSkill);
        }

        [UsedImplicitly]
        public void OnAbilityClick()
        {
            // Does nothing before Initialize or for items without an ability.
            if (_item == null || _item.Ability == null)
                return;

            UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_item));
        }

        [Serializable]
        private sealed class OfferImage
        {
            [SerializeField] private Image _companionImage;
            [SerializeField] private Image _otherItemsImage;

            public void Init(Item item)
            {
                // Any result other than true, including null if the result is nullable, picks
                // _otherItemsImage.
                var usedImage = item.TypeIsCompanion() == true ? _companionImage : _otherItemsImage;
                // Each image is active only when it is the chosen one, so only one of the two is
                // shown.
                SetImageActive(_companionImage, usedImage);
                SetImageActive(_otherItemsImage, usedImage);
                usedImage.sprite = StorageAtlasExt.LoadSprite(item);
            }

            private void SetImageActive(Image target, Image other)
            {
                target.gameObject.SetActive(target == other);
            }
        }
    }
}
