/*
 * Level-up screen. On init it shows the HP and max-energy gains between the user's new level and
 * the level below it. It also fills kill counters from the "oldLevelStats" statistics and sets the
 * level phrase. Close records the level as shown and requests back navigation, and disabling the
 * screen broadcasts EVENT_ON_DISABLE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UI.Screens.Common;
using UI.Screens.TechnologiesList;
using UnityEngine;
using UnityEngine.UI;


namespace UI.Screens.MissionRewards
{
    [UiScreen(Type = ScreenType.NewLevelScreen)]
    public class NewLevelScreen : MonoBehaviour, IInitWithContext
    {
        public const string EVENT_ON_DISABLE = "NewLevelScreen.EventOnDisable";
        [SerializeField] private SetPhrase _level;
        [SerializeField] private RectTransform _newTechnologyContainer;
        [SerializeField] private TechnologyBenefit _technologyBenefitItem;
        [SerializeField] private LevelBenefitsController _levelBenefitsController;
        [SerializeField] private GameObject _energyBar;
        [SerializeField] private Text _hpValue;
        [SerializeField] private Text _energyValue;
        [SerializeField] private Text _totalKillsCount;
        [SerializeField] private Text _grenadeKillsCount;
        [SerializeField] private Text _headshotKillsCount;
        [SerializeField] private Text _psiPowerKillsCaption;
        [SerializeField] private Text _psiPowerKillsCount;

        private bool _isNewTechnologyShown;
        private MonoBehaviourPool<TechnologyBenefit> _benefitsPool;
        private List<Technology> _technologies;
        private int _technologyIndex;
        private IDisposable _subscribtion;
        private Storage _storage;

        private void Awake()
        {
            // The pool builds TechnologyBenefit items from the prefab under
            // _newTechnologyContainer; InitWithContext releases all of them on each open.
            _benefitsPool = new MonoBehaviourPool<TechnologyBenefit>(_technologyBenefitItem, _newTechnologyContainer, 4);
            _storage = Storage.GetStorage();
        }

        public void InitWithContext(object context)
        {
            _isNewTechnologyShown = false;
            _benefitsPool.ReleaseAll();
            _technologyIndex = 0;

            var userInfo = UserInfo.GetUserInfo();
            var newLevel = userInfo.Level.CurrentValue;
            // The previous level is taken as the current level minus one, so the gains compare two
            // adjacent Levels entries.
            var prevLevel = newLevel - 1;

            Levels newLevels = _storage.Levels.FindValue(levels => levels.Level == newLevel);
            Levels prevLevels = _storage.Levels.FindValue(levels => levels.Level == prevLevel);


            // List.Find returns a default pair when no skill has the code, so a missing skill
            // reads as the value type's default.
            var newHp = newLevels.Skills.ToList().Find(pair => pair.Key.Code == "HP").Value;
            var newEnergyMax = newLevels.Skills.ToList().Find(pair => pair.Key.Code == "ENERGY_MAX").Value;

            var prevHp = prevLevels.Skills.ToList().Find(pair => pair.Key.Code == "HP").Value;
            var prevEnergyMax = prevLevels.Skills.ToList().Find(pair => pair.Key.Code == "ENERGY_MAX").Value;

            // For example, an HP of 120 at the new level and 100 at the old one shows "+20".
            var diffHp = (newHp - prevHp);
            var diffEnergyMax = (newEnergyMax - prevEnergyMax);

            // The energy row is shown only when max energy actually grew.
            _energyBar.SetActive(diffEnergyMax > 0);

            _hpValue.text = "+" + diffHp;
            _energyValue.text = "+" + diffEnergyMax;

            FillStats();

            _level.UpdatePhrase(newLevel);
            _technologyIndex = 0;
        }

        private void FillStats()
        {
            var userInfo = UserInfo.GetUserInfo();
            var valuesPairs = new List<KeyValuePair<Text, string>>
            {
                new KeyValuePair<Text, string>(_totalKillsCount, "killsCount"),
                new KeyValuePair<Text, string>(_grenadeKillsCount, "grenadeKillsCount"),
                new KeyValuePair<Text, string>(_headshotKillsCount, "killHeadshot"),
            };

            var fightInfo = LastFightInformation.LoadFightInfo();
            var mission = _storage.Missions.Values.FirstOrDefault(Item => Item.Id == fightInfo.MissionId);
            // The psi counter is hidden when the last fight's mission has a bonus-win element that
            // is the psi item; a mission not found by the stored id counts as not rewarded.
            var autopilotPsiPowerWinRewarded = mission != null && mission.BonusWin.Elements.Any(element => element.Data.DataIsItem() && element.Data.DataAsItem().Id.Id == _storage.PsiSettings.PsiItem.Id);
            var psiPowerStatEnable = userInfo.IsPsiPowerEnabled() && !autopilotPsiPowerWinRewarded;
            _psiPowerKillsCaption.gameObject.SetActive(psiPowerStatEnable);
            _psiPowerKillsCount.gameObject.SetActive(psiPowerStatEnable);
            if (psiPowerStatEnable)
                valuesPairs.Add(new KeyValuePair<Text, string>(_psiPowerKillsCount, "killWithPsiPower"));

            foreach (KeyValuePair<Text, string> pair in valuesPairs)
            {
                // Each label reads the statistic of its key from the "oldLevelStats" group.
                pair.Key.text = userInfo.Statistics["oldLevelStats", pair.Value].ToString();
            }

            // Appends a colored rich-text period to whichever label was added last, which is the
            // psi counter when shown and the headshot counter otherwise.
            valuesPairs[valuesPairs.Count - 1].Key.text += "<color=#86c0ccff>.</color>";
        }

        private void OnDisable()
        {
            _subscribtion.DisposeAndSetNull();
            _technologies = null;

            // Sent after the subscription and technology list are released, so listeners react to
            // the screen's end state.
            CommandsStreams.Main.OnNext(EVENT_ON_DISABLE);
        }

        [UsedImplicitly]
        public void Close()
        {
            // Stores the current level in NewLevelScreenShower.LastShownNewLevelScreen before
            // sending "UIManager.back".
            NewLevelScreenShower.LastShownNewLevelScreen = UserInfo.GetUserInfo().Level.CurrentValue;

            CommandsStreams.Main.OnNext("UIManager.back");
        }
    }
}
