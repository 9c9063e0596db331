/*
 * Fills the detail panel for the chosen production item. SetItem writes the title, grade, stats,
 * descriptions and counts, picks an animator slot layout from the item's kind, and subscribes to
 * the item's production state to keep the controls layout in step. Weapons get a rendered preview
 * texture that is requested over CommandsStreams.Main and delivered to UpdateImage. That texture
 * goes back to TexturesPool before each new request and on disable. ResetView clears animator
 * flags before the panel is reused, and OnDisable also drops the subscription.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Common;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.PlayerProfile;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.WeaponProduction
{
    public class ProductionItemInfo : MonoBehaviour
    {
        [SerializeField] private Text _title;
        [SerializeField] private DeltaValue _dps;
        [SerializeField] private Image _gradeImage;
        [SerializeField] private Text _gradeLevel;
        [SerializeField] private Text _requirementLabel;
        [SerializeField] private RawImage _weaponImage;
        [SerializeField] private Image _damageType;
        [SerializeField] private Image _consumableImage;
        [SerializeField] private GameObject _countLabelContainer;
        [SerializeField] private Text _countTitleLabel;
        [SerializeField] private Text _countLabel;
        [SerializeField] private Text[] _descriptions;
        [SerializeField] private Animator _animator;
        
        private RenderTexture _texture;

        /// <summary>
        /// Stored only in the animator's isLiked bool, so reading it returns whatever the animator
        /// currently holds.
        /// </summary>
        public bool IsLiked
        {
            get { return _animator.GetBool("isLiked"); }
            set { _animator.SetBool("isLiked", value); }
        }
        
        /// <summary>
        /// Set by SetItem and cleared by ResetView; it is null between those calls.
        /// </summary>
        public ServerData.Item Item;
        private IDisposable _itemSubscriptions;

        public void OnDisable()
        {
            Singleton<TexturesPool>.Instance.Release(ref _texture);
            Utils.DisposeAndSetNull(ref _itemSubscriptions);
        }

        /// <summary>
        /// Resets view before it is re-binded to another UserItem
        /// </summary>
        public void ResetView()
        {
            // Passing null selects the Ammo layout, which is also the fallback for unrecognised
            // item kinds.
            SetSlotState(null);
            _animator.SetInteger("ControlsState", 0);
            _animator.SetBool("isMultyPack", false);
            IsLiked = false;
            Item = null;
        }

        private void SetSlotState(ServerData.Item item)
        {
            var state = ProductionState.Ammo;
            if (item != null)
            {
                if (item.IsWeapon())
                {
                    state = ProductionState.Weapon;
                }
                else if (item.IsArmor())
                {
                    state = ProductionState.Armor;
                }
                else if (item.IsBattleItem() || item.IsKit())
                {
                    state = ProductionState.Ammo;
                }
            }
        
            // LeftSlotState receives the ProductionState value: Ammo 0, Weapon 1, Armor 2.
            _animator.SetInteger("LeftSlotState", (int) state);
        }

        public void SetItem(ProductionItem productionItem)
        {
            if (_itemSubscriptions != null)
            {
                Utils.DisposeAndSetNull(ref _itemSubscriptions);
            }

            var item = productionItem.Item;
            Item = item;
            _title.text = item.Title;
            SetSlotState(item);
            var userInfo = UserInfo.GetUserInfo();
            // Same technology test as the list tile: only a failed condition of type Technology
            // counts.
            var failedCondition = userInfo.GetFailedCondition(item.ProduceRestrictions);
            var isNeedTech = failedCondition != null && failedCondition.ConditionType == ConditionType.Technology;
            
            // The subscription updates ControlsState on later changes; the switch below sets the
            // value for the current state.
            _itemSubscriptions = new CompositeDisposable
            {
                productionItem.ProductionState.Subscribe(OnProductionStateChange)
            };

            // ControlsState codes: 0 Ready, 1 InProduction, 2 Unavailable, 3 Announced; Produced
            // and any other state keep the previous value.
            switch (productionItem.ProductionState.CurrentValue)
            {
                case ProductionItem.ProductionStates.Announced:
                    _animator.SetInteger("ControlsState", 3);
                    break;
                case ProductionItem.ProductionStates.Produced:
                    break;
                case ProductionItem.ProductionStates.Ready:
                    _animator.SetInteger("ControlsState", 0);
                    break;
                case ProductionItem.ProductionStates.Unavailable:
                    _animator.SetInteger("ControlsState", 2);
                    break;
                case ProductionItem.ProductionStates.InProduction:
                    _animator.SetInteger("ControlsState", 1);
                    break;
            }

            _animator.SetBool("isMultyPack", item.IsKit());
            
            // The requirement label is written only when a technology is missing; otherwise it
            // keeps its earlier text.
            if (isNeedTech)
            {
                var requiredTechnology = failedCondition.ConditionAsTechnology.Technology;
                var foundTech = userInfo.FindRequiredTech(requiredTechnology.Id);
                // Prefers the StorageTech of the user's matching entry and falls back to the
                // required technology itself.
                var targetTech = foundTech != null ? foundTech.StorageTech : requiredTechnology;
                var template =
                    GeneratorUtils.GetPhrase(Storage.GetStorage(), "StorageReqTechtext");
                _requirementLabel.text = template.F(targetTech.Title);
            }

            IsLiked = item.IsFavorite();
            var isCountLabelActive = false;
            if (item.IsWeapon())
            {
                _dps.UpdateView(item.GetDps());
                var rect = _weaponImage.rectTransform.rect;

                // The previous preview is returned to the pool before a new one is requested; the
                // callback stores the result.
                Singleton<TexturesPool>.Instance.Release(ref _texture);
                Vector2 previewSize = CameraTools.GetSize(_weaponImage);
                CommandsStreams.Main.OnNext("ModelViewr.getPreviewTexture", item.UiPrefab, new Action<RenderTexture>(UpdateImage), previewSize);

                var weaponType = item.Type as Item.ItemWeapon;
                if (weaponType == null)
                {
                    // For a weapon whose type is not ItemWeapon this returns early, skipping the
                    // grade, the damage type and the count-container update at the end.
                    return;
                }

                _gradeImage.sprite = weaponType.Class.LoadIconSprite();

                var damageTypeSprite = weaponType.DamageType.LoadIconSprite();
                // Without an icon, the previous damage-type sprite remains.
                if (damageTypeSprite != null)
                {
                    _damageType.sprite = damageTypeSprite;
                }
                
                // The level is always shown as 1 of the maximum, e.g. LevelMax 10 gives "1/10".
                _gradeLevel.text = "1/{0}".F(weaponType.Class.LevelMax);
            }
            else if (item.IsBattleItem() || item.IsKit())
            {
                // A kit is described by its first contained entry, so this expects the kit to list
                // at least one item.
                var productedItem = item.IsKit()
                    ? item.TypeAsKit().Items.First().Item
                    : item;
                // A consumable with amount 0 is built only to compute the impact value for the
                // description.
                var consumable = Network.Client.Consumable.BaseConsumable
                    .Create(productedItem, 0);
                var itemDescription = item.Description;
                var description = item.IsKit() 
                    ? itemDescription 
                    : itemDescription.F(Mathf.RoundToInt(consumable.GetImpactAmountForUi(userInfo)));

                _consumableImage.sprite = item.LoadSprite();

                Array.ForEach(_descriptions, desc => desc.text = description);
                var countTitlePhraseName = item.IsKit() 
                    ? "ProductionContainsItems" 
                    : "ProductionItemsInInventory";
                _countTitleLabel.text = GeneratorUtils
                    .GetPhrase(Storage.GetStorage(), countTitlePhraseName);

                if (item.IsKit())
                {
                    // A kit shows how many units of its first entry it contains.
                    _countLabel.text = item.TypeAsKit().Items.First().Count.ToString();
                }
                else
                {
                    var itemInfo = userInfo.Items.Find(info => info.Id == productedItem.Id);
                    // Shows how many the player already owns, or 0 if the item is not in the
                    // inventory.
                    _countLabel.text = (itemInfo != null ? itemInfo.Count.CurrentValue : 0).ToString();
                }

                isCountLabelActive = true;
            }
            else if (item.IsArmor())
            {
                var description = item.Description;

                _consumableImage.sprite = item.LoadSprite();

                Array.ForEach(_descriptions, desc => desc.text = description);
                var armorType = item.TypeAsArmor();
                _gradeImage.sprite = armorType.Class.LoadIconSprite();
                _gradeLevel.text = "1/{0}".F(armorType.Class.LevelMax);

                var itemInfo = item.CreateItemInfo() as ArmorInfo;
                if (itemInfo != null)
                {
                    // Armor health goes into the same DeltaValue widget that shows weapon DPS.
                    _dps.UpdateView(itemInfo.GetHealth());    
                }
                
                // The HP skill icon takes the damage-type slot for armor.
                _damageType.sprite = Storage.GetStorage().GetSkill("HP")
                        .LoadIconSprite();
            }

            // Only consumables and kits turn this on; every other path that reaches here hides it.
            _countLabelContainer.SetActive(isCountLabelActive);
        }

        private void OnProductionStateChange(ProductionItem.ProductionStates state)
        {
            switch (state)
            {
                case ProductionItem.ProductionStates.Announced:
                    _animator.SetInteger("ControlsState", 3);
                    break;
                case ProductionItem.ProductionStates.Produced:
                    break;
                case ProductionItem.ProductionStates.Ready:
                    _animator.SetInteger("ControlsState", 0);
                    break;
                case ProductionItem.ProductionStates.Unavailable:
                    _animator.SetInteger("ControlsState", 2);
                    break;
                case ProductionItem.ProductionStates.InProduction:
                    _animator.SetInteger("ControlsState", 1);
                    break;
            }
        }
        
        /// <summary>
        /// Called back with the pooled preview texture; it is released by the next weapon request
        /// or by OnDisable.
        /// </summary>
        private void UpdateImage(RenderTexture texture)
        {
            _texture = texture;
            _weaponImage.enabled = true;
            _weaponImage.texture = _texture;
        }

        public void SetSlotProductionMode()
        {
            // Forces the controls into the in-production layout (code 1) regardless of the bound
            // item's state.
            _animator.SetInteger("ControlsState", 1);
        }

        public enum ProductionState
        {
            Ammo,
            Weapon,
            Armor
        }
    }
}
