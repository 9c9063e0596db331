/*
 * Drives the companion profile screen, showing the selected companion's name, grade, bonus, level,
 * damage, health and leadership. It also shows what one upgrade, or a multi-step upgrade, would
 * add. InitWithContext picks the start companion, points the camera and model loaders at this
 * screen and draws the view. Selection broadcasts either switch the shown companion or, for a
 * second click on the shown one, send a command to equip it. A subscription to the shown
 * companion's upgrade data redraws the view whenever it changes.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using BaseScene;
using ServerData;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using UI.Screens.Story;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace UI.Screens.CompanionsProfile
{
    [UiScreen(Type = ScreenType.CompanionsProfile)]
    [RequireComponent(typeof(Animator))]
    public class CompanionsProfileScreen : MonoBehaviour, IInitWithContext
    {
        /// <summary>
        /// A row of stat texts: the current value, the gain from one upgrade and the gain from a
        /// multi-step upgrade.
        /// </summary>
        [Serializable]
        public class SkillDelta
        {
            public Text Current;
            public Text Next;
            public Text Multi;
        }

        private const string DELTA_FORMAT = "+{0}";

        [SerializeField] private Text _name;
        [SerializeField] private Text _secondTitle;
        [SerializeField] private Image _gradeIcon;
        [SerializeField] private Text _level;

        [SerializeField] private SkillDelta _dpsDelta;
        [SerializeField] private SkillDelta _dpsFakeDelta;
        [SerializeField] private SkillDelta _healthDelta;
        [SerializeField] private SkillDelta _healthFakeDelta;
        [SerializeField] private Image _currentDamageType;
        [SerializeField] private Image _nextDamageType;

        [SerializeField] private ContainerManager _priceContainer;

        [SerializeField] private CompanionUpgradeVirtualList _upgradeVirtualList;
        [SerializeField] private RawImage _rawImage;
        [SerializeField] private RectTransform _modelPlaceholder;

        [SerializeField] private TutorialButton _tutorialButton;
        [SerializeField] private UpgradeCompanionWidget _upgradeCompanionWidget;
        [SerializeField] private BonusSkillItem _bonusSkill;

        [SerializeField] private Text _leadCurrent;
        [SerializeField] private Text _leadValue;
        [SerializeField] private Text _leadUpgrade;

        private CompositeDisposable _subscriptions;
        private IDisposable _companionUpgradeSubscription;
        private CompanionInfo _selectedCompanion;
        private UserMoneyObserver _moneyObserver;
        private Animator _animator;

        private UserInfo _userInfo;

        private void OnEnable()
        {
            if (_userInfo == null)
                _userInfo = UserInfo.GetUserInfo();

            // The leadership total is written to its text on every change while the screen is
            // enabled.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<CompanionInfo>(CompanionItemInList.EVENT_SELECTED, OnCompanionSelected),
                _userInfo.Leadership.Subscribe(value => _leadCurrent.text = value.ToString())
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _companionUpgradeSubscription);
            Utils.DisposeAndSetNull(ref _moneyObserver);
        }

        public void InitWithContext(object context)
        {
            // Uses Unity's object truthiness so a missing or destroyed cached Animator is looked
            // up again.
            _animator = _animator ? _animator : GetComponent<Animator>();

            if (_userInfo == null)
                _userInfo = UserInfo.GetUserInfo();

            // The companion selected in the upgrade list is used as the start companion; it is
            // null while the user has no companion.
            SetSelectedCompanion(_upgradeVirtualList.SelectedCompanion);

            // Tells the character view which RawImage and screen to render to, asks for the
            // companion's model (possibly null), and hands over the placeholder for model layout.
            CommandsStreams.Main.OnNext<RawImage, ScreenType>("FightPrepareCharacterView.eventSetCameraTarget", _rawImage, ScreenType.CompanionsProfile);
            CommandsStreams.Main.OnNext<CompanionInfo>("CompanionModelLoader.loadCompanionModel", _selectedCompanion);
            CommandsStreams.Main.OnNext<RectTransform>("BotModelLoader.SetModelPlaceholder", _modelPlaceholder);
            if (_selectedCompanion != null)
                CommandsStreams.Main.OnNext<int>("SoundManager.EventAllyUpgradeScreenEnterSound", _selectedCompanion.Id);

            UpdateView();
        }

        /// <summary>
        /// The upgrade tab runs first and the description tab second, so the description tab's
        /// setting of the tutorial button is the one that remains.
        /// </summary>
        private void UpdateView()
        {
            UpdateUpgradeTab();
            UpdateDescriptionTab();
        }

        private void UpdateDescriptionTab()
        {
            _tutorialButton.gameObject.SetActive(false);
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
            if (_selectedCompanion != null)
                UpdateCommonInfo();
        }

        private void UpdateUpgradeTab()
        {
            _tutorialButton.gameObject.SetActive(true);
            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");

            _priceContainer.Clear();
            // With no companion, the text fields, grade icon and current stat texts are blanked
            // and nothing else is computed.
            if (_selectedCompanion == null)
            {
                _name.text = string.Empty;
                _secondTitle.text = string.Empty;
                _gradeIcon.sprite = null;

                _dpsDelta.Current.text = string.Empty;
                _dpsFakeDelta.Current.text = string.Empty;

                _healthDelta.Current.text = string.Empty;
                _healthFakeDelta.Current.text = string.Empty;
                return;
            }

            bool isFullyUpgraded = _selectedCompanion.IsFullyUpgraded();

            UpdateCommonInfo();

            // DPS is rounded to one decimal and formatted with the invariant culture, so the
            // decimal separator is always a point.
            string format = Math.Round(_selectedCompanion.GetDps(), 1)
                .ToString(System.Globalization.CultureInfo.InvariantCulture);
            _dpsFakeDelta.Current.text = _dpsDelta.Current.text = format;

            format = _selectedCompanion.GetHealth().ToString();
            _healthFakeDelta.Current.text = _healthDelta.Current.text = format;

            Sprite damageTypeIcon = _selectedCompanion.ItemCompanion.DamageType.LoadIconSprite();
            _currentDamageType.sprite = damageTypeIcon;
            this._upgradeCompanionWidget.Init(this._selectedCompanion, "LEVEL");

            if (!isFullyUpgraded)
            {
                var next = GetUpgradedCompanion();

                // Both values are rounded before subtracting so the delta matches the shown
                // numbers: 12.34 shows as 12.3 and 13.06 as 13.1, giving +0.8. The difference is
                // rounded again to drop floating-point noise such as 0.7999999.
                var diff = Math.Round(next.GetDps(), 1) - Math.Round(_selectedCompanion.GetDps(), 1);
                format = DELTA_FORMAT.F(Math.Round(diff, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                _dpsFakeDelta.Next.text = _dpsDelta.Next.text = format;

                format = DELTA_FORMAT.F(next.GetHealth() - _selectedCompanion.GetHealth());
                _healthFakeDelta.Next.text = _healthDelta.Next.text = format;

                // The damage type does not change with upgrades, so the next icon reuses the
                // current one.
                _nextDamageType.sprite = damageTypeIcon;

                var nextMulti = GetUpgradedCompanion(true);


                var diffMulti = Math.Round(nextMulti.GetDps(), 1) - Math.Round(_selectedCompanion.GetDps(), 1);
                format = DELTA_FORMAT.F(Math.Round(diffMulti, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                _dpsFakeDelta.Multi.text = _dpsDelta.Multi.text = format;

                format = DELTA_FORMAT.F(nextMulti.GetHealth() - _selectedCompanion.GetHealth());
            _healthFakeDelta.Multi.text = _healthDelta.Multi.text = format;

            _leadValue.text = DELTA_FORMAT.F(_selectedCompanion.ItemCompanion.Leadership);
            // The leadership gain is the per-level leadership times the levels gained: leadership
            // 2 and a jump from level 3 to 5 shows "+4".
            _leadUpgrade.text = DELTA_FORMAT.F(_selectedCompanion.ItemCompanion.Leadership * (nextMulti.Level - _selectedCompanion.Level));
        }
    }

        private void UpdateCommonInfo()
        {
            _name.text = _selectedCompanion.Item.FirstName;
            _secondTitle.text = _selectedCompanion.Item.SecondName;
            _gradeIcon.sprite = _selectedCompanion.ItemCompanion.Class.LoadIconSprite();

            // Drives the animator's "HaveBonus" flag from the same common-skill check that
            // BonusSkillItem uses to show its row.
            bool haveBonus = _selectedCompanion.Item.CommonSkills.Any();
            this._animator.SetBool("HaveBonus", haveBonus);

            _bonusSkill.Initialize(_selectedCompanion.Item);
            _level.text = "{0}/{1}".F(_selectedCompanion.GetLevel() + 1, _selectedCompanion.GetMaxLevel() + 1);
        }

        private void OnCompanionSelected(CompanionInfo selectedCompanion)
        {
            var isSelect = this._selectedCompanion.Equals(selectedCompanion);
            CompanionInfo equippedCompanion = UserInfo.GetUserInfo().GetEquippedCompanion();
            var isEquipped = this._selectedCompanion.Equals(equippedCompanion);

            // Clicking the already shown companion when it is not equipped sends a command to
            // equip it and plays the add-to-team sound, keeping the current view. Any other click
            // switches the shown companion and redraws.
            if (isSelect && !isEquipped)
            {
                var itemSetCommand = new ItemSetCommand(_selectedCompanion.Id)
                {
                    OnSuccess = data => { },
                    OnError = Debug.LogError
                };

                CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", itemSetCommand);
                CommandsStreams.Main.OnNext<int>("SoundManager.EventAllyAddToTeamSound", _selectedCompanion.Id);
            }
            else
            {
                SetSelectedCompanion(selectedCompanion);
                UpdateView();
            }

            // The select sound is skipped only when the click was on the companion that is already
            // shown and equipped.
            bool isSkip = isSelect && isEquipped;
            if (!isSkip)
            {
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.CompanionItemSelect);
            }
        }

        private void SetSelectedCompanion(CompanionInfo selectedCompanion)
        {
            this._selectedCompanion = selectedCompanion;

            // Releases the previous companion's upgrade subscription before subscribing to the new
            // one; a null companion leaves none.
            Utils.Dispose(this._companionUpgradeSubscription);
            this._companionUpgradeSubscription = this._selectedCompanion != null ? this._selectedCompanion.SkillsUpgradesData.Subscribe(this.OnCompanionUpgraded) : null;
        }

        private void OnCompanionUpgraded(SkillsUpgradesData skillsUpgradesData)
        {
            this.UpdateView();
        }

        /// <summary>
        /// Builds a throwaway companion with the stats it would have after upgrading, used only for
        /// the preview deltas. A fully upgraded companion gets a copy with its current data.
        /// </summary>
        private CompanionInfo GetUpgradedCompanion(bool multiUpgrade = false)
        {
            if (_selectedCompanion.IsFullyUpgraded())
            {
                return new CompanionInfo(_selectedCompanion.Item, _selectedCompanion.SkillsUpgradesData.CurrentValue);
            }
            // Works on a clone of the current upgrades so the shown companion's own data stays as
            // it is.
            var skillUpgrades = _selectedCompanion.SkillsUpgradesData.CurrentValue.SkillsUpgrades
                .Clone();

            foreach (Item.SkillsSkill skill in _selectedCompanion.Item.Skills)
            {
                // A single upgrade raises each of the item's skills by one. A multi-step upgrade
                // adds the step returned by GetMultiUpgradeStep, based on that skill's current
                // level.
                if (!multiUpgrade)
                {
                    skillUpgrades.IncValue(skill.Skill.Code);
                }
                else
                {
                    int buttonClicks = _selectedCompanion.GetSkillLevel(skill.Skill.Code);
                    skillUpgrades.AddValue(skill.Skill.Code, skill.GetMultiUpgradeStep(buttonClicks));
                }
            }
            return new CompanionInfo(_selectedCompanion.Item, new SkillsUpgradesData(skillUpgrades));
        }
    }
}
