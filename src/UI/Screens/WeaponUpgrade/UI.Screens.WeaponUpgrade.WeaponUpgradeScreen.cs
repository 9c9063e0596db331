/*
 * Controls the weapon upgrade screen. It shows one weapon from a list passed in the open context,
 * sets up the sibling widgets for that weapon, keeps the experience label and animator in sync
 * through reactive subscriptions, and toggles a preview mode that moves the weapon model.
 * InitWithContext and arrow clicks both go through UpdateContent, which rebuilds every
 * subscription for the shown weapon and tells the camera, menu unit and model loader about it
 * through the main command stream. _isPreviewMode and _weaponInfo persist between these calls;
 * OnDisable resets preview and subscriptions, and the close button either leaves preview or
 * navigates back.
 */
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using System;
using System.Collections.Generic;
using UI.Screens.PlayerProfile.Weapons;
using UI.Screens.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using Yarx.Subjects;
using CompositeDisposable = Yarx.CompositeDisposable;

namespace UI.Screens.WeaponUpgrade
{
    [UnityEngine.RequireComponent(typeof(WeaponIcon))]
    [UnityEngine.RequireComponent(typeof(WeaponUpgradeArrowController))]
    [UnityEngine.RequireComponent(typeof(UnityEngine.Animator))]
    [UnityEngine.RequireComponent(typeof(UpgradeItemWidget))]
    [UiScreen(Type = ScreenType.WeaponUpgrade)]
    public class WeaponUpgradeScreen : UnityEngine.MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// Сообщает, что нажали на какую-либо стрелку карусели.
        /// </summary>
        public const string EVENT_UPDATE_CONTENT = "WeaponUpgradeScreen.eventUpdateContext";
        /// <summary>
        /// Включает предпросмотр, сдвигая модель и включая сцену "Еще"
        /// </summary>
        public const string EVENT_SET_PREVIEW = "WeaponUpgradeScreen.eventSetPreview";
        /// <summary>
        /// Zoom_In and Zoom_Out play when preview mode is entered and left, Open_Screen plays on
        /// each InitWithContext, and isPressed fires after any stat upgrade.
        /// </summary>
        private const string ANIMATOR_TRIGGER_ZOOM_IN = "Zoom_In";
        private const string ANIMATOR_TRIGGER_ZOOM_OUT = "Zoom_Out";
        private const string ANIMATOR_TRIGGER_OPEN_SCREEN = "Open_Screen";
        private const string ANIMATOR_TRIGGER_IS_PRESSED = "isPressed";

        [SerializeField] private RawImage _rawImage;
        [SerializeField] private RectTransform _characterPlaceholder;
        [SerializeField] private Image[] _damageIcons;
        [SerializeField] private WeaponIcons _weaponIcons;
        [SerializeField] private Text _expLabel;
        [SerializeField] private ItemAbilityRowView _itemAbility;
        [SerializeField] private UpgradeSkillInfo _dpsSkillInfo;
        [SerializeField] private ItemInfoWidget _itemInfo;
        [SerializeField] private WeaponBonusItem[] _bonusItems;
        private CompositeDisposable _subscriptions;
        private Animator _animator;
        private WeaponInfo _weaponInfo;
        private bool _isPreviewMode;

        /// <summary>
        /// Each time the screen is shown it takes over the shared close button, rebinds the
        /// animator so parameters and triggers from the last visit are reset, and enables
        /// multi-touch; OnDisable undoes all of these.
        /// </summary>
        private void OnEnable()
        {
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", OnCloseClick);
            _animator = GetComponent<Animator>();
            _animator.Rebind();
            Input.multiTouchEnabled = true;
        }

        private void OnDisable()
        {
            Input.multiTouchEnabled = false;
            // Preview mode is cleared without animation so the next open starts in normal mode,
            // and the close callback is set to null so the button no longer calls into this
            // screen.
            _isPreviewMode = false;
            Utils.DisposeAndSetNull(ref _subscriptions);
            _animator.Rebind();
            CommandsStreams.Main.OnNext("FightPrepareCharacterView.eventResetCameraTarget");
            CommandsStreams.Main.OnNext<Action>("CloseButton.SetCloseCallback", null);
        }

        private void OnCloseClick()
        {
            // In preview mode the close button only leaves preview; a second press closes the
            // screen.
            if (_isPreviewMode)
            {
                OnWeaponSwapClick();
            }
            else
            {
                // Clearing the weapon makes the next InitWithContext take the weapon from its
                // context instead of the last one shown.
                _weaponInfo = null;
                CommandsStreams.Main.OnNext("UIManager.back");
            }
        }

        public void InitWithContext(object context)
        {
            // A weapon still remembered from an earlier visit wins over the one in the context; it
            // is non-null only when the screen was left other than through the close button.
            UpdateContent(_weaponInfo ?? Utils.GetFromContext<WeaponInfo>(context), context);
            // Not animated, so no zoom trigger or EVENT_SET_PREVIEW is sent; stale zoom triggers
            // are then reset so only Open_Screen plays.
            SetPreviewMode(false, false);
            _animator.ResetTrigger(ANIMATOR_TRIGGER_ZOOM_IN);
            _animator.ResetTrigger(ANIMATOR_TRIGGER_ZOOM_OUT);
            _animator.SetTrigger(ANIMATOR_TRIGGER_OPEN_SCREEN);
        }

        /// <summary>
        /// Используется для выбора последнего оружия, на котором была кнопка апгрейда.
        /// Иначе будет выбираться оружие из конфига.
        /// </summary>
        private void UpdateContent(ServerSide.UserInfoComponents.WeaponInfo selected, object context)
        {
            // The context is expected to carry both the selected weapon and the filtered list; the
            // arrow controller gets the list so it can cycle through it.
            _weaponInfo = selected;
            List<WeaponInfo> filtredItems = Utils.GetFromContext<List<WeaponInfo>>(context);
            GetComponent<WeaponUpgradeArrowController>().Init(filtredItems, _weaponInfo);
            GetComponent<UpgradeItemWidget>().Init(_weaponInfo, "WEAPON_DAMAGE");
            _dpsSkillInfo.Initialize(_weaponInfo, "WEAPON_DAMAGE");
            _itemInfo.Initialize(_weaponInfo);
            _itemAbility.Init(_weaponInfo.Item);

            // The weapon kind selects which experience currency applies; its icon is passed to the
            // bonus rows and is null when no icon matches.
            AdminInfo.WeaponExpMoneyCodes expCode = AdminInfo.GetWeaponExpMoneyCode(_weaponInfo.ItemWeapon.Kind.Type);
            WeaponIcons.WeaponExpIcon expIcon = Utils.Find<WeaponIcons.WeaponExpIcon>(_weaponIcons.WeaponExpIcons, icon => icon.Type == expCode);
            Sprite expSprite = expIcon != null ? expIcon.Icon : null;

            List<Item.ItemWeapon.WeaponBonus> bonuses = _weaponInfo.ItemWeapon.Bonuses;
            // Bonus slots are shown only for indices that have a bonus: with three slots and two
            // bonuses, slots 0 and 1 are initialised and slot 2 is hidden.
            for (int i = 0; i < _bonusItems.Length; i++)
            {
                WeaponBonusItem bonusItem = _bonusItems[i];
                bool hasBonus = bonuses.Count > i;
                bonusItem.gameObject.SetActive(hasBonus);
                if (hasBonus)
                {
                    bonusItem.Init(_weaponInfo, i, expSprite);
                }
            }

            // Every damage icon gets the same sprite for the weapon's damage type.
            foreach (Image damageIcon in _damageIcons)
            {
                damageIcon.sprite = StorageAtlasExt.LoadIconSprite(_weaponInfo.ItemWeapon.DamageType);
            }

            // All subscriptions belong to the shown weapon, so they are disposed and rebuilt on
            // every content change; both the skills data and the experience balance refresh the
            // level view, and the arrow event re-enters UpdateContent.
            Utils.DisposeAndSetNull(ref _subscriptions);
            UserInfo.MoneyCount expMoney = UserInfo.GetUserInfo().Money.Find(money => money.Code == ((int)expCode).ToString());
            _subscriptions = new CompositeDisposable
            {
                _weaponInfo.Data.SkillsUpgradesData.Subscribe(OnWeaponUpdated),
                expMoney.Count.Subscribe(OnExpChanged),
                CommandsStreams.Main.Subscribe("UpgradeStatRow.UpdateStat", OnUpdateStat),
                CommandsStreams.Main.Subscribe<object>(EVENT_UPDATE_CONTENT, OnArrowClick)
            };

            // The camera render target, the menu unit's weapon, the model's preview flag and its
            // placeholder are all pushed here so the 3D view follows the selection; the preview
            // flag sent is the current one, before InitWithContext resets it.
            CommandsStreams.Main.OnNext<RawImage, ScreenType>("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.WeaponUpgrade);
            CommandsStreams.Main.OnNext<WeaponInfo>("MenuUnit.changeWeapon", _weaponInfo);
            CommandsStreams.Main.OnNext<bool>("UpgradeWeaponModelController.SetPreviewMode", _isPreviewMode);
            CommandsStreams.Main.OnNext<RectTransform>("BotModelLoader.SetModelPlaceholder", _characterPlaceholder);
        }

        /// <summary>
        /// Смена направления карусели.
        /// </summary>
        private void OnArrowClick(object context)
        {
            // The arrow controller wraps the neighbouring weapon together with the same list, so
            // this context has the same shape as the one InitWithContext received.
            WeaponInfo selected = Utils.GetFromContext<WeaponInfo>(context);
            UpdateContent(selected, context);
        }

        /// <summary>
        /// Переключение режима предпросмотра
        /// </summary>
        public void OnWeaponSwapClick()
        {
            SetPreviewMode(!_isPreviewMode, true);
        }

        private void UpdateLevel()
        {
            GetComponent<WeaponIcon>().UpdateView(new WeaponAdapter.WeaponData(_weaponInfo), null, false);
            AdminInfo.WeaponExpMoneyCodes expCode = AdminInfo.GetWeaponExpMoneyCode(_weaponInfo.ItemWeapon.Kind.Type);
            UserInfo userInfo = UserInfo.GetUserInfo();
            int expValue = userInfo.Money.Find(item => item.Code == ((int)expCode).ToString()).Count.CurrentValue;
            _expLabel.text = expValue.ToString();
            // The animator integer runs opposite to its name: 0 means the balance is above zero, 1
            // means it is zero or less.
            bool hasExp = expValue > 0;
            _animator.SetInteger("isEnoughExp", hasExp ? 0 : 1);
        }

        /// <summary>
        /// Both reactive callbacks ignore their payload and re-read the current values in
        /// UpdateLevel.
        /// </summary>
        private void OnExpChanged(int expValue)
        {
            UpdateLevel();
        }

        private void OnWeaponUpdated(ServerSide.UserInfoComponents.SkillsUpgradesData skillsUpgradesData)
        {
            UpdateLevel();
        }

        private void OnUpdateStat()
        {
            _animator.SetTrigger(ANIMATOR_TRIGGER_IS_PRESSED);
        }

        [JetBrains.Annotations.UsedImplicitly]
        public void OnAbilityClick()
        {
            // Nothing opens when no weapon is shown or the item has no ability.
            if (_weaponInfo == null || _weaponInfo.Item.Ability == null)
            {
                return;
            }

            UIManager.OpenScreen(ScreenType.ItemAbility, Utils.WrapToContext(_weaponInfo.Item), false);
        }

        /// <summary>
        /// Включение/выключение режима предпросмотра мода
        /// Двигает модель оружия и включает сцену "Еще"
        /// </summary>
        private void SetPreviewMode(bool enable, bool animated)
        {
            // The model controller is told first; the animator triggers and the EVENT_SET_PREVIEW
            // broadcast, which WeaponUpgradePreviewTransition uses to move the model, happen only
            // when animated.
            CommandsStreams.Main.OnNext<bool>("UpgradeWeaponModelController.SetPreviewMode", enable);
            _isPreviewMode = enable;

            if (animated)
            {
                // The opposite trigger is reset first so a quick double toggle does not leave both
                // zoom triggers pending: entering preview resets Zoom_Out and sets Zoom_In.
                _animator.ResetTrigger(_isPreviewMode ? ANIMATOR_TRIGGER_ZOOM_OUT : ANIMATOR_TRIGGER_ZOOM_IN);
                _animator.SetTrigger(_isPreviewMode ? ANIMATOR_TRIGGER_ZOOM_IN : ANIMATOR_TRIGGER_ZOOM_OUT);
                CommandsStreams.Main.OnNext<bool>(EVENT_SET_PREVIEW, _isPreviewMode);
            }

            // When returning to normal mode the character placeholder is sent to the model loader
            // again.
            if (!_isPreviewMode)
            {
                CommandsStreams.Main.OnNext<RectTransform>("BotModelLoader.SetModelPlaceholder", _characterPlaceholder);
            }
        }
    }
}
