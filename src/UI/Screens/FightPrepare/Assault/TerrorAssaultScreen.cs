/*
 * Shows the pre-assault summary for a terror point and lets the player launch an assault when the
 * odds and leadership allow it. InitWithContext builds the server command, and InitVisual turns
 * weapon and mastery damage into percentages of the terror's damage and sets the animator state.
 * The command is sent only from OnAssaultClick. On success the result, a crossfade step and the
 * bonus log are published for TerrorAssaultView. Subscriptions to the transition fade and hide
 * events live from OnEnable to OnDisable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide;
using UI.Screens.FightPrepare.Transition;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerData;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.FightPrepare.Assault
{
    [UiScreen(Type = ScreenType.TerrorAssault)]
    public class TerrorAssaultScreen : TransitionScreen
    {
        /// <summary>
        /// Published by InitVisual when the context can resume. TerrorAssaultView subscribes to the
        /// same string and re-enables its camera animator.
        /// </summary>
        public const string EVENT_ASSAULT_RESUME = "TerrorAssaultScreen.AssaultResume";
        /// <summary>
        /// Published by the view's final step on victory, just before the rewards screen opens.
        /// Here it only sets the canvas alpha to 0.
        /// </summary>
        public const string EVENT_HIDE_ALL = "TerrorAssaultScreen.HideAll";

        /// <summary>
        /// Seconds that CrossfadeBackgroundStep waits after it requests the interface and
        /// background fades.
        /// </summary>
        [SerializeField] private float _fadeInDuration = 1f;
        [SerializeField] private TerrorAssaultStatsItem _primaryWeaponStats;
        [SerializeField] private TerrorAssaultStatsItem _secondaryWeaponStats;
        [SerializeField] private Text _masteryDps;
        [SerializeField] private Text _masteryPercent;
        [SerializeField] private Text _totalPercent;
        [SerializeField] private Text _totalPercentDescription;
        [SerializeField] private Text _minimalRequiredLeadership;
        [SerializeField] private TerrorAssaultStarItems _stars;
        [SerializeField] private FightPrepareEnergyIndicator _energyIndicator;
        /// <summary>
        /// Set in InitVisual. Both this flag and _isAssaultAvailable must be true before
        /// OnAssaultClick does anything.
        /// </summary>
        private bool _areChancesGood;
        private bool _isAssaultAvailable;
        /// <summary>
        /// Built in InitWithContext but sent to the server only from OnAssaultClick, so it can be
        /// reused if energy runs short and the player retries.
        /// </summary>
        private GameCommandBase _command;
        private IDisposable _subscriptions;
        private bool _isPsiStormAvailable;
        private CanvasGroup _canvasGroup;

        private void OnEnable()
        {
            // The CanvasGroup is optional. Without one, SetScreenVisibility does nothing.
            _canvasGroup = GetComponent<CanvasGroup>();
            SetScreenVisibility(true);

            // Recreated on every enable and disposed in OnDisable, so repeated enable/disable
            // cycles never stack duplicate handlers.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("TransitionView.FadeInterfaces", OnFadeInterfaces),
                CommandsStreams.Main.Subscribe<bool>("TransitionView.FadeBackground", OnFadeBackground),
                CommandsStreams.Main.Subscribe(EVENT_HIDE_ALL, () => { SetScreenVisibility(false); })
            };
        }

        private void SetScreenVisibility(bool isVisible)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = isVisible ? 1 : 0;
            }
        }

        public override void InitWithContext(object context)
        {
            base.InitWithContext(context);
            // The command is prepared before any visuals exist. Its success callback later flips
            // CanResumeAssault on this same context object.
            TerrorAssaultContext terrorAssaultContext = context.GetFromContext<TerrorAssaultContext>();
            SendCommand(terrorAssaultContext);
            FightPrepareScreen.SaveLastTerrorGlobePoint(_game);
        }

        protected override void InitVisual(object context)
        {
            TerrorAssaultContext terrorAssaultContext = context.GetFromContext<TerrorAssaultContext>();
            // After a finished assault the context is marked resumable. Re-initialising then skips
            // all the stat setup and only tells the view to resume.
            if (terrorAssaultContext.CanResumeAssault)
            {
                CommandsStreams.Main.OnNext(EVENT_ASSAULT_RESUME);
                return;
            }
            UserInfo user = UserInfo.GetUserInfo();
            // The terror's base damage is scaled by the player's level and rating. It is floored
            // at 1 so the percent division never divides by zero, e.g. a scaled value of 0 becomes
            // 1.
            float terrorDps = terrorAssaultContext.TerrorPoint.DpsLocation * _game.GetBotHpMultiplier(user.Level.CurrentValue, user.Rating.CurrentValue);
            terrorDps = Mathf.Max(terrorDps, 1);
            // Each weapon contributes a percentage, not raw damage, so playerDps is really a sum
            // of percentages, each clamped to 0..100.
            int playerDps = InitWeaponStats(_primaryWeaponStats, user, _game.GetFraction().WeaponRecomendation[0].WeaponKind, terrorDps);
            playerDps += InitWeaponStats(_secondaryWeaponStats, user, _game.GetFraction().WeaponRecomendation[1].WeaponKind, terrorDps);
            int mastery = user.GetSkill("MASTERY").CurrentValue;
            Storage storage = Storage.GetStorage();
            // Example: mastery 10 with a multiplier of 5 gives 50 mastery damage. Against a terror
            // damage of 200 that is 25%, which is added to the sum.
            float masteryDps = mastery * storage.TerrorsSettings.MultDPSForMastery;
            int masteryPercent = CalculatePercent(masteryDps, terrorDps);
            playerDps += masteryPercent;

            _masteryDps.text = mastery.ToString();
            _masteryPercent.text = "+" + masteryPercent + "%";
            _totalPercent.text = _totalPercentDescription.text = Mathf.Clamp(playerDps, 0, 100) + "%";
            _minimalRequiredLeadership.text = _leader.MinLeadershipForAssault.ToString();
            Terror terror = (Terror)_game;
            TerrorType terrorType = terror.Type;
            _stars.Init(terrorType.Complexity);
            // If the serialized reference is lost, the indicator is found among the children,
            // including inactive ones, so Init and OnDisable still have a target.
            if (_energyIndicator == null)
            {
                UnityEngine.Debug.LogError("_energyIndicator reference is missing: auto-assigning...");
                _energyIndicator = GetComponentInChildren<FightPrepareEnergyIndicator>(true);
            }
            _energyIndicator.Init(storage.EnergySettings.StartCost.Assault, false);

            // The chance counts as good when the summed percentage reaches the configured minimum.
            _areChancesGood = storage.TerrorsSettings.AssaultMinChance <= playerDps;
            // Complexity above 2 selects the psi-storm state and always makes the normal assault
            // unavailable.
            _isPsiStormAvailable = terrorType.Complexity > 2;
            _isAssaultAvailable = _leader.MinLeadershipForAssault <= user.Leadership.CurrentValue && terrorType.AssaultAvailable && !_isPsiStormAvailable;
            _animator.SetBool("isChanceGood", _areChancesGood);
            // AssaultState is 2 for psi storm, 0 when the assault is available, and 1 when
            // leadership is too low or the terror type disallows assault.
            _animator.SetInteger("AssaultState", _isPsiStormAvailable? 2 : (_isAssaultAvailable? 0 : 1));
            _animator.SetInteger("State", 0);
            // Keeps the animator state when the screen object is disabled, so re-enabling does not
            // reset the chosen state.
            _animator.keepAnimatorControllerStateOnDisable = true;
            _background.color = Color.white;
        }

        private void SendCommand(TerrorAssaultContext terrorAssaultContext)
        {
            _command = new InitateTerrorAssaultCommand(_game, terrorAssaultContext.TerrorsCooldown)
            {
                OnSuccess = result =>
                {
                    bool isSucceded = false;
                    // A null result counts as a defeat.
                    if (result != null)
                    {
                        isSucceded = JsonUtils.JsonGetInt("win", result) == 1;
                    }

                    // Marks the context so a later InitVisual goes straight to the resume path
                    // instead of showing the assault choice again.
                    terrorAssaultContext.CanResumeAssault = true;
                    ICutSceneStep crossfadeBackgroundStep = new CrossfadeBackgroundStep(_fadeInDuration);
                    // Closes the info and globe screens and records the fight result before the
                    // cut-scene starts.
                    PrepareFocus(_game, isSucceded);
                    Dictionary<string, object> bonusLog = JsonUtils.JsonGetDict("bonusLog", result);
                    BonusLogInfo bonus = new BonusLogInfo(bonusLog, 1f);

                    // TerrorAssaultView.OnAssaultResult receives these three values and builds the
                    // cut-scene from them.
                    CommandsStreams.Main.OnNext("TerrorAssaultScreen.AssaultResult", isSucceded, crossfadeBackgroundStep, bonus);
                },
                OnError = (string errorMessage) =>
                {
                    UnityEngine.Debug.LogError(errorMessage);
                    // On a server error the screen closes, so the player is not left on a pending
                    // assault.
                    Close();
                }
            };
        }

        /// <summary>
        /// The first cut-scene step after the animator toggle. It asks the transition view to fade
        /// out the interfaces and the background, then holds for the given number of seconds.
        /// </summary>
        private sealed class CrossfadeBackgroundStep : CutSceneStep
        {
            private readonly float _duration;

            public CrossfadeBackgroundStep(float duration)
            {
                _duration = duration;
            }

            public override IEnumerator Execute()
            {
                CommandsStreams.Main.OnNext("TransitionView.FadeInterfaces", true);
                CommandsStreams.Main.OnNext("TransitionView.FadeBackground", true);
                float time = 0;
                // Time is accumulated per frame, so the step lasts at least one frame whenever the
                // duration is above zero.
                while (time < _duration)
                {
                    time += Time.deltaTime;
                    yield return null;
                }
            }
        }
        
        private void OnFadeBackground(bool fade)
        {
            // Driven by the background-fade event that CrossfadeBackgroundStep publishes.
            GetComponent<Animator>().SetBool("isHideRawImage", fade);
        }
        
        private void OnDisable()
        {
            // Re-enables the close button that OnAssaultClick hides while the command is in
            // flight.
            CommandsStreams.Main.OnNext("CloseButton.EventSetActive", true);
            CommandsStreams.Main.OnNext("TransitionView.Clear");
            // Relies on _energyIndicator having been assigned or found in InitVisual.
            _energyIndicator.Dispose();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void ShowNotEnoughLeadershipScreen()
        {
            // Reads the leader again instead of using _leader, so it works no matter when it is
            // called.
            Units leader = BotsHelper.GetLeader(_game);
            int minLeadershipForAssault = leader.MinLeadershipForAssault;

            UIManager.OpenScreen(ScreenType.NotEnoughLeadershipPopup, new Utils.Wrapper<int>(minLeadershipForAssault), false);
        }

        private static void PrepareFocus(ILocalGame terror, bool isSucceedeed)
        {
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.TerrorInfo);
            CommandsStreams.Main.OnNext("UIManager.closeScreen", ScreenType.GlobeScreen);

            // The terror's id is stored as a PvE mission id so the base focus and the upgrade
            // recommendation can react after returning.
            var fightInfo = new GamePlay.LastFightInfo { GameMode = GameMode.PVE, MissionId = terror.GetId(), IsVictory = isSucceedeed };
            GamePlay.LastFightInformation.SaveFightInfo(fightInfo);
            GamePlay.FocusLastFightController.SetFocusOnBaseFlag();
            UI.Screens.BaseMission.UpgradeRecommendationScreenController.SetShowAtBaseFlag(fightInfo);
        }

        [UsedImplicitly]
        public void OnAssaultClick()
        {
            // Clicks do nothing while the chance is too low or the assault is unavailable.
            if (!_areChancesGood || !_isAssaultAvailable)
            {
                return;
            }

            // The close button is hidden while the command is sent. The energy popup is shown
            // instead if the assault start cost cannot be paid.
            if (_energyIndicator.IsEnoughEnergy)
            {
                CommandsStreams.Main.OnNext("CloseButton.EventSetActive", false);
                CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", _command);
            }
            else
            {
                UIManager.OpenScreen(ScreenType.RestoreEnergyPopup, null, false);
            }
        }

        [UsedImplicitly]
        public override void OnLeftButtonClick()
        {
            // Moves the animator to state 1 only when the assault is allowed. OnBackClick returns
            // it to 0.
            if (!_isAssaultAvailable)
            {
                return;
            }
            _animator.SetInteger("State", 1);
        }

        [UsedImplicitly]
        public void OnBackClick()
        {
            _animator.SetInteger("State", 0);
        }

        [UsedImplicitly]
        public void OnCloseClick()
        {
            Close();
        }

        private void Close()
        {
            UIManager.CloseScreen(ScreenType.TerrorAssault);
        }

        private int InitWeaponStats(TerrorAssaultStatsItem statsItem, UserInfo userInfo, WeaponKinds weaponKind, float terrorDps)
        {
            // Uses the player's best weapon of the kind the fraction recommends. Its damage is
            // shown and also converted to a percentage of the terror's damage.
            UserInfoComponents.WeaponInfo weapon = userInfo.GetBestWeapon(weaponKind);
            int weaponDps = weapon.GetDps();
            int percent = CalculatePercent(weaponDps, terrorDps);
            statsItem.Init(weapon.Item.Title, weaponDps, weapon.ItemWeapon.DamageType.LoadIconSprite(), percent);
            return percent;
        }

        private int CalculatePercent(float dps, float terrorDps)
        {
            // Example: 150 damage against 600 gives 25%. 900 against 600 gives 150, which is
            // clamped to 100.
            float dubPercent = dps / terrorDps * 100;
            int percent = Mathf.RoundToInt(dubPercent);
            return Mathf.Clamp(percent, 0, 100);
        }
    }
}
