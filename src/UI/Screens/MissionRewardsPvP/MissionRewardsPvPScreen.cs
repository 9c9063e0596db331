/*
 * Post-fight PvP results screen, marked obsolete. It lists the fight size header, experience,
 * weapon experience, the rating change, positive money rewards and medal rows. Init fills
 * everything at once except the medals, which a coroutine adds one at a time. Each added row waits
 * until its animation raises the RewardRowAnimated mecanim event, which OnMecanimEvent catches
 * before the next row appears. The _runNextAnimation flag is the only state shared between the
 * coroutine and that handler. Next leaves the screen by sending Connector.exit.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.MissionRewardsPvP {
    [UiScreen(Type = ScreenType.MissionRewardsPvp), System.Obsolete()]
    public class MissionRewardsPvpScreen : MissionRewardBaseScreen {
        public const string EVENT_DATE_CLICK = "MissionRewardsPvpScreen.EventDateClick";

        private enum MedalRowType {
            KillCount,
            Bloody,
            Hero,
            Sreak,
            Total
        }

        /// <summary>
        /// Display settings for one medal row, passed to RewardRowView.Init together with the
        /// value.
        /// </summary>
        public class RatingRowConfig {
            public RatingRowConfig(bool showZeroValue, bool showShield, bool showPercentSymbol, string phraseCode) {
                ShowZeroValue = showZeroValue;
                ShowShield = showShield;
                ShowPercentSymbol = showPercentSymbol;
                PhraseCode = phraseCode;
            }
            public bool ShowZeroValue { get; private set; }
            public bool ShowShield { get; private set; }
            public bool ShowPercentSymbol { get; private set; }
            public string PhraseCode { get; private set; }
        }

        [SerializeField]
        private Text _headerLabel;
        [SerializeField]
        private Text _experienceLabel;
        [SerializeField]
        private GameObject _weaponExpContainer;
        [SerializeField]
        private GameObject _weaponExpItemPrefab;
        [SerializeField]
        private GameObject _resourcesContainer;
        [SerializeField]
        private GameObject _resourceItemPrefab;
        [SerializeField]
        private WeaponIcons _weaponIcons;
        [SerializeField]
        private GameObject _ratingRowPrefab;
        [SerializeField]
        private GameObject _ratingRowsContainer;
        [SerializeField]
        private ScrollRectTweener _scrollRectTweener;
        [SerializeField]
        private Animator _pvpResult;
        [SerializeField]
        private Sprite _ratingIcon;

        private CompositeDisposable _subscriptions;
        private bool _runNextAnimation;
        /// <summary>
        /// All five medal rows share the same settings (zero values hidden, shield shown); only the
        /// phrase code differs.
        /// </summary>
        private readonly Dictionary<MedalRowType, RatingRowConfig> _ratingRowConfigs =
            new Dictionary<MedalRowType, RatingRowConfig> {
                {
                    MedalRowType.KillCount,
                    new RatingRowConfig(showZeroValue: false, showShield: true, showPercentSymbol: false, phraseCode: "PVPRewardRowKillCount")
                },
                {
                    MedalRowType.Bloody,
                    new RatingRowConfig(showZeroValue: false, showShield: true, showPercentSymbol: false, phraseCode: "PVPRewardRowBloody")
                },
                {
                    MedalRowType.Hero,
                    new RatingRowConfig(showZeroValue: false, showShield: true, showPercentSymbol: false, phraseCode: "PVPRewardRowHero")
                },
                {
                    MedalRowType.Sreak,
                    new RatingRowConfig(showZeroValue: false, showShield: true, showPercentSymbol: false, phraseCode: "PVPRewardRowWinCombo")
                },
                {
                    MedalRowType.Total,
                    new RatingRowConfig(showZeroValue: false, showShield: true, showPercentSymbol: false, phraseCode: "PVPRewardRowTotal")
                }
            };


        private void Awake() {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMecanimEvent));
        }

        /// <summary>
        /// Ends the mecanim subscription made in Awake.
        /// </summary>
        private void OnDestroy() {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnMecanimEvent(string eventName, GameObject sender) {
            // Other mecanim events are ignored; this one releases the coroutine waiting in
            // FillMedalsRows.
            if (eventName != "RewardRowAnimated") return;
            _runNextAnimation = true;
        }

        public void OnDateButtonClick() {
            // Only broadcasts the date click to any subscriber of EVENT_DATE_CLICK.
            CommandsStreams.Main.OnNext(MissionRewardsPvpScreen.EVENT_DATE_CLICK);
        }

        public void OnNextButtonClick() {
            LoadBaseScene();
        }

        protected override void Init(object context) {
            var data = context.GetFromContext<FightFinishInfo>();
            Dictionary<string, int> weaponExp = context.GetFromContext<Dictionary<string, int>>();
            FillHeaderView(data);
            FillExperienceRow(data);
            FillWeaponExpRows(weaponExp);
            // The rating item is created before the money rewards, so it comes first in the shared
            // resources container.
            AddRatingContainerItem(data.RatingDelta);
            FillRewardRows(data.BonusLog);
            StartCoroutine(FillMedalsRows(data));
        }

        private void FillExperienceRow(FightFinishInfo data) {
            _experienceLabel.text = data.Experience.ToString();
        }

        /// <summary>
        /// AddMedalRowIfNeed returns true when it skipped a row, so the wait passes at once. It
        /// returns false when it added a row, so the loop yields frames until that row's animation
        /// event arrives. No wait follows the Total row.
        /// </summary>
        private IEnumerator FillMedalsRows(FightFinishInfo data) {
            // Only the kill row gets an extra format argument, the kill count.
            _runNextAnimation =
                AddMedalRowIfNeed(MedalRowType.KillCount, data.MedalKills, data.KillsCount);
            while (!_runNextAnimation) {
                yield return null;
            }
            _runNextAnimation =
                AddMedalRowIfNeed(MedalRowType.Bloody, data.MedalBloodyKills);
            while (!_runNextAnimation) {
                yield return null;
            }
            _runNextAnimation =
                AddMedalRowIfNeed(MedalRowType.Hero, data.MedalHero);
            while (!_runNextAnimation) {
                yield return null;
            }
            _runNextAnimation =
                AddMedalRowIfNeed(MedalRowType.Sreak, data.MedalStreak);
            while (!_runNextAnimation) {
                yield return null;
            }
            _runNextAnimation =
                AddMedalRowIfNeed(MedalRowType.Total, data.Medals);
        }

        private bool AddMedalRowIfNeed(MedalRowType ratingRowType, int value, object formatArg = null) {
            var config = _ratingRowConfigs[ratingRowType];
            // A zero value adds nothing when ShowZeroValue is off, which with the current configs
            // is every zero medal.
            if (value == 0 && !config.ShowZeroValue) {
                return true;
            }
            var row = Instantiate(_ratingRowPrefab, _ratingRowsContainer.transform, false);
            var rowView = row.GetComponent<RewardRowView>();
            rowView.Init(config, value, formatArg);
            _scrollRectTweener.ScrollVertical(0f, 0.3f);
            return false;
        }

        private void FillWeaponExpRows(Dictionary<string, int> weaponExp) {
            if (weaponExp == null) {
                return;
            }
            foreach (var pair in weaponExp) {
                // Keys are converted from string to an int code, and codes failing
                // IsWeaponExpMoneyCode are dropped in AddWeaponExpContainerItem.
                AddWeaponExpContainerItem(pair.Value, pair.Key.StringToInt());
            }
        }

        private void FillRewardRows(BonusLogInfo bonusLogInfo) {
            if (bonusLogInfo == null) {
                return;
            }
            foreach (var item in bonusLogInfo.Items) {
                var bonusMoney = item as BonusMoneyInfo;
                if (bonusMoney == null) {
                    continue;
                }
                // Only money bonuses with a positive value get a row; other bonus kinds and zero
                // or negative values are skipped.
                if (bonusMoney.Value <= 0) {
                    continue;
                }
                AddRewardContainerItem(bonusMoney.Value, bonusMoney.MoneyType.Code);
            }
        }

        private void FillHeaderView(FightFinishInfo data) {
            var storage = ServerData.Storage.GetStorage();
            // The header title comes from the storage's PvP size entry whose Id equals the fight's
            // SizeId.
            var finalSize = storage.PvpSizes.FindValue(item => item.Id == data.SizeId);
            _headerLabel.text = finalSize.Title;
            _pvpResult.SetBool("isVictory", data.Winner);
        }

        private void AddRewardContainerItem(int value, int code) {
            // Rows appear only for codes AdminInfo treats as common money, and code 11 is excluded
            // as well.
            if (!AdminInfo.IsCommonMoneyCode(code) || code == 11)
            {
                return;
            }
            var go = Instantiate(_resourceItemPrefab, _resourcesContainer.transform, false);
            // Icons are matched by casting each entry's Type to int; with no match, the prefab
            // keeps its own sprite.
            var resourceIcon = _weaponIcons.ResourceGainIcons.Find(item => (int) item.Type == code);
            SetTextAndIcon(go, value, resourceIcon != null ? resourceIcon.Icon : null);
        }

        private void AddWeaponExpContainerItem(int value, int code) {
            if (!AdminInfo.IsWeaponExpMoneyCode(code)) {
                return;
            }
            var go = Instantiate(_weaponExpItemPrefab, _weaponExpContainer.transform, false);
            var expIcon = _weaponIcons.WeaponExpIcons.Find(item => (int)item.Type == code);
            SetTextAndIcon(go, value, expIcon != null ? expIcon.Icon : null);
        }

        private void SetTextAndIcon(GameObject go, int value, Sprite icon) {
            // The prefab's root must carry the Text. The icon goes to the first Image found on it
            // or its children, if there is one.
            go.GetComponent<Text>().text = string.Format("{0}", value);
            if (icon == null) {
                return;
            }
            var image = go.GetComponentInChildren<Image>();
            if (image == null) {
                return;
            }
            image.sprite = icon;
        }

        private void AddRatingContainerItem(int value) {
            // Shown whatever the value, including zero or a negative change, unlike the money
            // rows.
            var go = Instantiate(_resourceItemPrefab, _resourcesContainer.transform, false);
            var image = go.GetComponentInChildren<Image>();
            go.GetComponent<Text>().text = string.Format("{0}", value);
            if (image == null) {
                return;
            }
            image.sprite = _ratingIcon;
        }

        private static void LoadBaseScene() {
            CommandsStreams.Main.OnNext("Connector.exit");
        }
    }
}
