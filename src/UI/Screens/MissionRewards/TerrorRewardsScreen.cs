/*
 * Results screen for a terror fight, reached either from an assault (no GameOverData in the
 * context) or from a PvE or coop battle. InitWithContext reads everything from the context object.
 * It shows the money reward with its domination bonus and the science progress bar, and for coop
 * it also fills the ally panel with a damage share. The Next button works in two steps when a
 * science bonus exists: the first press plays ShowNext and the second exits. Without a science
 * bonus, the first press exits. Subscriptions live from InitWithContext until OnDisable, which
 * also restores the top panel hidden in OnEnable.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using ServerSide.Time;
using UI.Screens.CoopVictory;
using UI.Screens.FightLoadingPvp;
using UI.Screens.FightPrepare.Assault;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.MissionRewards {
    [UiScreen(Type = ScreenType.TerrorRewardsPve)]
    public class TerrorRewardsScreen : RewardScreenBase {
        [SerializeField] private Text _allyUsername;
        [SerializeField] private Text _damageInfo;
        [SerializeField] private AvatarIcon _avatarIcon;
        [SerializeField] private Image _flag;
        [SerializeField] private UI.Screens.AnotherPlayerProfile.ShowAnotherPlayerProfileButton _allyProfileButton;
        [SerializeField] private MissionRewardItem _missionReward;
        [SerializeField] private ScienceProgressBar _scienceProgressBar;
        [SerializeField] private CoopDominationBonusInfo _coopDominationBonus;
        private CompositeDisposable _subscriptions;
        private Animator _animator;
        private UserInfo _userInfo;
        private GameMode _gameMode;
        private Terror _terror;
        bool _isAssault;
        bool _shouldExitOnNext;

        private void Awake() {
            _animator = GetComponent<Animator>();
        }

        private void OnEnable() {
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", false);
        }

        private void OnDisable() {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            CommandsStreams.Main.OnNext("UIManager.eventShowTopPanel", true);
        }

        public override void InitWithContext(object context) {
            base.InitWithContext(context);
            // Disposing the old subscription first keeps a re-initialised screen from handling
            // each reward selection twice.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable() {
                CommandsStreams.Main.Subscribe<RewardItemBase>("RewardItemBase.eventSelect", OnClickReward)
            };
            _userInfo = UserInfo.GetUserInfo();
            var gameOverData = context.GetFromContext<GameOverData>();
            var fightFinishInfo = context.GetFromContext<FightFinishInfo>();
            var bonuses = context.GetFromContext<BonusLogInfo>();
            // When the context's bonus log is empty, the one inside FightFinishInfo is used
            // instead, if it is present.
            if (bonuses.Items.Count == 0 && fightFinishInfo != null) {
                bonuses = fightFinishInfo.BonusLog;
            }
            // A missing GameOverData marks an assault. An assault is treated as PVE, and on exit
            // it closes the screen instead of sending Connector.exit.
            _isAssault = gameOverData == null;
            _gameMode = _isAssault ? GameMode.PVE : gameOverData.Mode;
            _terror = context.GetFromContext<ServerData.ILocalGame>() as Terror;
            var isCoopBattle = _gameMode == GameMode.COOP;
            _animator.SetBool("isCoop", isCoopBattle);
            ShowReward();
            ShowScienceProgressBar(bonuses);
            if (isCoopBattle)
                FillCoopPanel(context);
        }

        private void ShowReward() {
            if (_terror.Rewards == null) {
                Debug.LogError("Cant find reward for terror");
                return;
            }
            // Only the first money bonus among the terror's rewards is shown; other bonus kinds
            // are ignored here.
            BonusMoneyInfo bonus = _terror.Rewards.Items.OfType<BonusMoneyInfo>().FirstOrDefault();
            if (bonus == null) {
                Debug.LogError("Cant find MONEY reward for terror");
                return;
            }
            RewardItemBase.RewardData bonusData = PvePvpRewardScreen.GetRewardData(bonus, _userInfo, hasMultiplier: true);
            _missionReward.gameObject.GetComponent<FadeOutHorizontalScrollItem>().enabled = false;
            _missionReward.Init(bonusData);

            var dominationBonus = this.GetDominationBonus(bonusData);

            _coopDominationBonus.Init(bonus.MoneyType, dominationBonus);
        }

        private void ShowScienceProgressBar(BonusLogInfo bonuses) {
            var userSkillBonuses = bonuses.Items.OfType<BonusSkillInfo>();
            var scienceBonuse = userSkillBonuses.FirstOrDefault((BonusSkillInfo skill) => skill.Skill.Code == "SCIENCE");
            int startFightScienceLevel = _userInfo.StartFightScienceLevel;

            // With no science bonus there is nothing for the second step to show, so Next exits at
            // once.
            _shouldExitOnNext = scienceBonuse == null;
            if (scienceBonuse != null) {
                _scienceProgressBar.Initialize(scienceBonuse, startFightScienceLevel, null);
            }
        }

        private void OnClickReward(RewardItemBase data) {
            data.Reward.ShowInformationPopup();
        }

        private int GetDominationBonus(RewardItemBase.RewardData bonus)
        {

            // The bonus is the precise reward raised by the percentage, minus the already shown
            // rounded count. Example: RewardPrecise 100.4, RewardCount 100 and percent 20 give
            // 100.4 * 1.2 - 100 = 20.48, which rounds to 20.
            var percent = ServerData.Storage.GetStorage().TerrorsSettings.DominationBonus;
            var percentMultiplier = 1 + (percent / 100f);
            return Mathf.RoundToInt(bonus.RewardPrecise * percentMultiplier - bonus.RewardCount);
        }

        private void FillCoopPanel(object context) {
            var storage = ServerData.Storage.GetStorage();
            var ally = _userInfo.CoopInformation.Ally;
            _allyUsername.text = ally.Name;
            _flag.sprite = FlagUtils.GetFlagSprite(ally.Country, Groups.Blue);
            _avatarIcon.Initialize(ally.Avatar);
            var gameOverData = context.GetFromContext<GameOverData>();

            var acceptData = context.GetFromContext<AcceptData>();
            var playerId = acceptData.PlayerId;
            _allyProfileButton.Initialize(ally.UserId, acceptData.IsBot(ally.UserId));
            // The player's row is the first entry IsPlayer matches. The compared row is the first
            // entry that is not that one, whatever its group.
            var member = gameOverData.DamageInfo
                .Find((info) => IsPlayer(info, playerId));
            var enemy = gameOverData.DamageInfo
                .Find((info) => info != member);
            var isBonus = false;
            if (member == null || enemy == null) {
                _damageInfo.text = storage.GetPhrase("VictoryCoopProfitLbl").F(0);
            }
            else {
                // The percentage is the compared entry's damage over the total damage of the Blue
                // group. Example: 300 of 1000 gives 30, which is below 50 and so sets isBonus.
                int teamDamage = gameOverData.DamageInfo
                    .FindAll((player) => player.Group == Groups.Blue)
                    .Sum(item => item.Damage);
                var percent = Mathf.RoundToInt(100 * enemy.Damage / (float) teamDamage);
                _damageInfo.text = storage.GetPhrase("VictoryCoopProfitLbl").F(percent);
                isBonus = percent < 50;
            }
            _animator.SetBool("isBonus", isBonus);
        }

        private bool IsPlayer(GameOverData.DamagePercentInfo info, string playerId) {
            // Any id beginning with "p" also counts as a match, not only the exact id.
            return info.PlayerId == playerId || info.PlayerId.StartsWith("p");
        }

        public void OnFriendButtonTouch() {
            // Only logs; the button does nothing else.
            Debug.Log("OnFriendButtonTouch");
        }

        public void ExitFromScreen() {
            if (_isAssault) {
                UIManager.CloseScreen(ScreenType.TerrorRewardsPve);
            } else {
                CommandsStreams.Main.OnNext("Connector.exit");
            }
        }

        public override void OnNextButtonClick() {
            if (_shouldExitOnNext) {
                ExitFromScreen();
                return;
            }
            _shouldExitOnNext = true;
            _animator.SetTrigger("ShowNext");
        }
    }
}
