/*
 * Shows end-of-fight rewards for PvE and PvP. Init reads GameOverData, the bonus log and, for PvP,
 * FightFinishInfo from the context, and fills two lists: medal rows and bonus entries.
 * ShowNextItem then takes rewards one at a time from the ends of those lists, medals first. The
 * MissionRewardItem.onItemShown command calls ShowNextItem again, so items appear in a chain until
 * both lists are empty, and a click during that chain shows the rest at once. In PvP the rating
 * bar comes first, and the chain waits for _pvpShowRewardsDelay or a rating click. Screens in
 * _screensToShow are opened before the screen continues, and _openAction tells the next
 * InitWithContext call whether to initialise, head for exit or continue to the PvP rewards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using BaseScene;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.Common;
using UI.Screens.NewLeague;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using ItemInfo = ServerSide.UserInfoComponents.ItemInfo;
using Time = ServerSide.Time;

namespace UI.Screens.MissionRewards
{
    [UiScreen(Type = ScreenType.MissionRewardPveNew)]
    public class PvePvpRewardScreen : RewardScreenBase
    {
        /// <summary>
        /// Published by OnDateButtonClick; this class does not subscribe to it.
        /// </summary>
        public const string EVENT_DATA_CLICK = "PvePvpRewardScreen.EventDataClick";

        /// <summary>
        /// Decides what the next InitWithContext call does; it is set before a queued screen is
        /// opened.
        /// </summary>
        private enum OpenAction
        {
            FirstOpen,
            ReturnToBase,
            ShowPvpRewards
        }
            
        /// <summary>
        /// One PvP medal row. PhraseCode receives text already fetched with GetPhrase, and that
        /// text is used directly as the row title.
        /// </summary>
        private class PvpMedalReward
        {
            public int Count;
            public string PhraseCode;
                
            public PvpMedalReward(int count, string phraseCode)
            {
                Count = count;
                PhraseCode = phraseCode;
            }
        }

        [UsedImplicitly, SerializeField] private RewardsScroll _scroll;
        [UsedImplicitly, SerializeField] private RectTransform _content;
        /// <summary>
        /// Pivot x of the content when few rewards fit without scrolling; see Init.
        /// </summary>
        [SerializeField, UsedImplicitly] private float _smallContentPivot;
        [SerializeField, UsedImplicitly] private MissionRewardItem _rewardItem;
        [SerializeField, UsedImplicitly] private RatingProgressbar _ratingProgressbar;
        /// <summary>
        /// Compared in Update with time summed from Time.GameTime.DeltaTime before the screen moves
        /// past the rating view.
        /// </summary>
        [SerializeField, UsedImplicitly] private float _pvpShowRewardsDelay;
        [SerializeField, UsedImplicitly] private ScienceProgressBar _scienceProgressBar;
        /// <summary>
        /// Item ids that ShouldDisplayItemReward leaves out of the list.
        /// </summary>
        [UsedImplicitly, SerializeField] private List<int> _hiddenItemsId = new List<int>();

        private MonoBehaviourPool<MissionRewardItem> _rewardItemsPool;
        /// <summary>
        /// Rows already on screen, newest at index 0, matching their sibling order.
        /// </summary>
        private List<MissionRewardItem> _activeRewards = new List<MissionRewardItem>();        
        /// <summary>
        /// Pending bonus rewards, consumed from the end, so money entries (appended last) come out
        /// before item entries.
        /// </summary>
        private List<BonusLogItem> _bonusItems = new List<BonusLogItem>();        
        private List<PvpMedalReward> _medalRewards = new List<PvpMedalReward>();
        /// <summary>
        /// Screens to open before this one continues; InitPvp adds NewLeague when
        /// NewLeagueScreen.GetLeague returns a league.
        /// </summary>
        private readonly Queue<KeyValuePair<ScreenType, object>> _screensToShow = new Queue<KeyValuePair<ScreenType, object>>();
        private bool _isPvp;
        private Animator _animator;
        private Yarx.CompositeDisposable _subscriptions;
        /// <summary>
        /// Total medals from the fight, subtracted from the current medal balance to show the
        /// balance before the fight.
        /// </summary>
        private int _totalRewardedMedals;
        /// <summary>
        /// True while the PvP rating view still has to hand over to the reward chain;
        /// ShowPvpRewards clears it so the handover happens once.
        /// </summary>
        private bool _ratingShown;
        /// <summary>
        /// Set after ShowNextItem puts a row on screen and cleared once it finds nothing left;
        /// OnClickReward loops on it.
        /// </summary>
        private bool _isShowing;
        private bool _isTimerEnabled;
        private bool _isScienceProgressShown;
        private float _timer;
        private Leagues _newLeague;
        private OpenAction _openAction;
        private BonusLogInfo _bonusLog;

        /// <summary>
        /// True when the rating view has not handed over yet and PvP rewards are pending.
        /// </summary>
        private bool NeedShowPvpReward => _ratingShown && (_medalRewards.Count > 0 || _bonusItems.Count > 0);

        private void Awake()
        {
            _animator = GetComponent<Animator>();
            _rewardItemsPool = new MonoBehaviourPool<MissionRewardItem>(_rewardItem, _scroll.content, 4);
            // Both subscriptions last for the object's lifetime and are disposed in OnDestroy.
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("MissionRewardItem.onItemShown", () => ShowNextItem(false)),
                CommandsStreams.Main.Subscribe<RewardItemBase>(RewardItemBase.EVENT_SELECT, OnClickReward)
            };
        }

        /// <summary>
        /// While rows are still appearing, a click on any reward finishes the sequence: visible
        /// rows skip their animation, and the remaining ones are created already shown. Otherwise a
        /// click opens the information popup for that row.
        /// </summary>
        private void OnClickReward(RewardItemBase reward)
        {
            if (_isShowing)
            {
                foreach (var rewardItem in _activeRewards)
                {
                    rewardItem.ForceShow();
                }
                
                // Each call takes one pending reward and leaves _isShowing false once none remain,
                // so the loop ends.
                while (_isShowing)
                {
                    ShowNextItem(true);
                }
                
                return;
            }
            
            // The select command is shared by every RewardItemBase, so only rows shown by this
            // screen react.
            var rewardIndex = _activeRewards.FindIndex(item => item == reward);

            if (rewardIndex != -1)
            {
                reward.Reward.ShowInformationPopup();
            }
        }

        /// <summary>
        /// Runs on first open and on each later initialisation of this screen; _openAction picks
        /// the branch.
        /// </summary>
        public override void InitWithContext(object context)
        {
            switch (_openAction)
            {
                case OpenAction.FirstOpen:
                    base.InitWithContext(context);
                    Init(context);
                    break;
                case OpenAction.ReturnToBase:
                    if (!TryOpenNextScreen())
                    {
                        // Reset so that the next use of the screen runs a full Init.
                        _openAction = OpenAction.FirstOpen;
                        CommandsStreams.Main.OnNext("Connector.exit");
                    }
                    break;
                case OpenAction.ShowPvpRewards:
                    if (!TryOpenNextScreen())
                        ShowPvpRewards();
                    break;
            }
        }

        /// <summary>
        /// Resets the per-fight state. PvE starts the item chain at once, while PvP leaves it to
        /// Update or OnRatingClick.
        /// </summary>
        private void Init(object context)
        {
            _medalRewards.Clear();
            _bonusItems.Clear();
            var mode = context.GetFromContext<GameOverData>().Mode;
            _bonusLog = context.GetFromContext<BonusLogInfo>();
            
            _isPvp = mode == GameMode.PVP;
            _animator.SetBool("isPvP", _isPvp);
            // Only PvP has a rating view to wait for before the rewards.
            _ratingShown = _isPvp;
            _timer = 0;
            _isTimerEnabled = true;
            _totalRewardedMedals = 0;
            
            if (_isPvp)
            {
                InitPvp(context);
            }
            else
            {
                InitPve(context);
            }
            
            // Counted before any reward is taken. With more than four rewards, horizontal
            // scrolling is on and the pivot x is 0; with three, for example, scrolling is off and
            // _smallContentPivot is used.
            var isCentered = _bonusItems.Count + _medalRewards.Count > 4;
            
            _scroll.horizontal = isCentered;
            var pivot = _content.pivot;
            pivot.x = isCentered ? 0 : _smallContentPivot;
            _content.pivot = pivot;
        }

        /// <summary>
        /// Runs once per fight. After the delay it turns itself off and either starts the PvP
        /// rewards or only shows the buttons; PvE always takes the second path because _ratingShown
        /// is false there.
        /// </summary>
        private void Update()
        {
            if (!_isTimerEnabled)
            {
                return;
            }
            
            _timer += Time.GameTime.DeltaTime;
            
            if (_timer < _pvpShowRewardsDelay)
            {
                return;
            }
            
            _isTimerEnabled = false;
            
            if (NeedShowPvpReward)
            {
                _openAction = OpenAction.ShowPvpRewards;
                if (!TryOpenNextScreen())
                {
                    ShowPvpRewards();
                }
            }
            else
            {
                _animator.SetTrigger("ShowButtons");
            }
        }

        /// <summary>
        /// Medal rows are added in the order kills, bloody, hero, streak; rows are taken from the
        /// end, so streak shows first. Rows with zero medals are not added.
        /// </summary>
        private void InitPvp(object context)
        {
            var userInfo = UserInfo.GetUserInfo();
            var storage = Storage.GetStorage();
            var fightResult = context.GetFromContext<FightFinishInfo>();
            _totalRewardedMedals = fightResult.Medals;
            SetBonusItems(fightResult.BonusLog.Items);
            
            AddMedalReward(fightResult.MedalKills, Utils.F(storage.GetPhrase("PVPRewardRowKillCount"), fightResult.KillsCount));
            AddMedalReward(fightResult.MedalBloodyKills, storage.GetPhrase("PVPRewardRowBloody"));
            AddMedalReward(fightResult.MedalHero, storage.GetPhrase("PVPRewardRowHero"));
            AddMedalReward(fightResult.MedalStreak, storage.GetPhrase("PVPRewardRowWinCombo"));
            
            var leagueSkill = userInfo.GetSkill("LEAGUE");
            // The league found from the LEAGUE skill value frames the rating bar. Without a match,
            // both the bar and the new-league check are skipped.
            var oldLeague = storage.FindLeague(leagueSkill.CurrentValue);

            if (oldLeague != null)
            {
                _ratingProgressbar.ShowProgress(oldLeague, fightResult.Rating, fightResult.RatingDelta, fightResult.RatingDelta);
                _newLeague = NewLeagueScreen.GetLeague();
                
                if (_newLeague != null)
                {
                    _screensToShow.Enqueue(new KeyValuePair<ScreenType, object>(ScreenType.NewLeague, Utils.WrapToContext(_newLeague)));
                }
            }
        }

        private void InitPve(object context)
        {
            var bonusLog = context.GetFromContext<BonusLogInfo>();
            SetBonusItems(bonusLog.Items);
            // Starts the chain through StartShowItems, which waits one frame before the first row.
            StartCoroutine(StartShowItems());
        }
        
        /// <summary>
        /// Two passes: displayable items first, then every money entry, so money sits at the end
        /// and is popped first. For example, [money A, item B, money C] becomes [B, A, C] and is
        /// shown as C, A, B. Other entry types are dropped.
        /// </summary>
        private void SetBonusItems(List<BonusLogItem> items)
        {
            foreach (var item in items)
            {
                if (item is BonusItemInfo)
                {
                    var bonusInfo = item as BonusItemInfo;
                    if (ShouldDisplayItemReward(bonusInfo.Item))
                    {
                        _bonusItems.Add(item);
                    }
                }
            }
            
            foreach (var item in items)
            {
                if (item is BonusMoneyInfo)
                {
                    _bonusItems.Add(item);
                }
            }
        }

        private void AddMedalReward(int medalsCount, string title)
        {
            if (medalsCount > 0)
            {
                _medalRewards.Add(new PvpMedalReward(medalsCount, title));
            }
        }

        [UsedImplicitly]
        public void OnRatingClick()
        {
            if (NeedShowPvpReward)
            {
                _openAction = OpenAction.ShowPvpRewards;
                if (!TryOpenNextScreen())
                {
                    ShowPvpRewards();
                }
            }
            else
            {
                _animator.SetTrigger("ShowButtons");
            }
        }

        [UsedImplicitly]
        public void OnDateButtonClick()
        {
            CommandsStreams.Main.OnNext(EVENT_DATA_CLICK);
        }

        /// <summary>
        /// The first press may show the science progress instead. Later presses open the queued
        /// screens one by one and finally send Connector.exit.
        /// </summary>
        public override void OnNextButtonClick()
        {
            if (!_isScienceProgressShown && TryShowScienceProgress())
            {
                return;
            }
            
            _openAction = OpenAction.ReturnToBase;
            if (!TryOpenNextScreen())
            {
                _openAction = OpenAction.FirstOpen;
                CommandsStreams.Main.OnNext("Connector.exit");
            }
        }

        private bool TryShowScienceProgress()
        {
            // Set before the check, so the science view is tried only once, even when there is no
            // SCIENCE bonus.
            _isScienceProgressShown = true;

            if (_bonusLog != null)
            {
                var bonusSkills = _bonusLog.Items.OfType<BonusSkillInfo>();
                var scienceSkill = bonusSkills.FirstOrDefault(skill => skill.Skill.Code == "SCIENCE");
                if (scienceSkill != null)
                {
                    _animator.SetTrigger("ShowNext");
                    var userInfo = UserInfo.GetUserInfo();
                    // The bar animates from the science level recorded at fight start.
                    var prevValue = userInfo.StartFightScienceLevel;
                    _scienceProgressBar.Initialize(scienceSkill, prevValue, null);
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Always triggers ShowButtons. It returns true when a queued screen was opened, and the
        /// screen then waits for the next InitWithContext, which acts on _openAction.
        /// </summary>
        private bool TryOpenNextScreen()
        {
            _animator.SetTrigger("ShowButtons");
            if (_screensToShow.Count == 0)
            {
                return false;
            }

            var screenToShow = _screensToShow.Dequeue();
            UIManager.OpenScreen(screenToShow.Key, screenToShow.Value, true);
            return true;
        }

        private void ShowPvpRewards()
        {
            // Clearing this makes NeedShowPvpReward false, so the PvP rewards start only once.
            _ratingShown = false;
            _animator.SetTrigger("ShowPvPReward");
            StartCoroutine(StartShowItems());
        }

        private IEnumerator StartShowItems()
        {
            yield return null;
            ShowNextItem(false);
        }

        /// <summary>
        /// Takes the next reward, places a pooled row at the top and either animates it or shows it
        /// at once. _isShowing is cleared first, so it stays false when nothing is left; that ends
        /// both the event-driven chain and the loop in OnClickReward.
        /// </summary>
        private void ShowNextItem(bool forceShowing)
        {
            _isShowing = false;
            var reward = GetNextMissionReward();
            if (reward == null) return;
            CommandsStreams.Main.OnNext<SoundManager.ActionE>("SoundManager.EventSoundAction", SoundManager.ActionE.FightRewardItem);
            var rewardItem = _rewardItemsPool.Take();
            rewardItem.Init(reward);
            
            if (forceShowing)
            {
                rewardItem.ForceShow();
            }
            else
            {
                rewardItem.StartMoneyCalculation();
            }
            
            _activeRewards.Insert(0, rewardItem);
            var rectTransformItem = rewardItem.transform as RectTransform;
            rectTransformItem.SetAsFirstSibling();
            _scroll.InitializeNewScrollItem(rewardItem.gameObject);
            _isShowing = true;
            
            // Once more than one row is on screen it scrolls to the new first row; the very first
            // row resets the scroll to its origin.
            if (_activeRewards.Count > 1)
            {
                _scroll.ScrollToItem(0);
            }
            else
            {
                _scroll.JumpToPosition(Vector2.zero);
            }
        }

        private RewardItemBase.RewardData GetNextMissionReward()
        {
            // Every medal row comes before any bonus reward.
            return GetNextMedalReward() ?? GetNextBonusReward();
        }

        /// <summary>
        /// Pops from the end. An item entry flagged to hide on the reward screen is skipped by
        /// moving straight to the next entry.
        /// </summary>
        private RewardItemBase.RewardData GetNextBonusReward()
        {
            if (_bonusItems.Count == 0) return null;
            var reward = _bonusItems[_bonusItems.Count - 1];
            _bonusItems.RemoveAt(_bonusItems.Count - 1);
            var userInfo = UserInfo.GetUserInfo();
            
            if (reward is BonusMoneyInfo)
            {
                var rewardData = GetRewardData(reward, userInfo, false);

                if (_isPvp)
                {
                    var storage = Storage.GetStorage();
                    // In PvP the money row takes the pvp_place phrase as its title instead of the
                    // money type's title.
                    rewardData.Title = storage.GetPhrase("pvp_place");
                }
                
                return rewardData;
            }

            if (reward is BonusItemInfo)
            {
                var bonusItem = (reward as BonusItemInfo);
                var itemId = bonusItem.Item.Id;
                
                if (bonusItem.Item.ShouldHideOnRewardScreen)
                {
                    return GetNextBonusReward();
                }
                
                var userItem = userInfo.Items.Find(userItemInfo => userItemInfo.Id == itemId);
                // Count before the reward is the current count minus the reward, floored at 0.
                // Owning 5 with a reward of 3 shows 2, and an item not owned shows 0.
                var preValue = userItem?.Count.CurrentValue ?? 0;
                var userCount = Mathf.Max(0, preValue - bonusItem.Count);
                return new RewardItemBase.RewardData(bonusItem.Item, bonusItem.Count, userCount);
            }
            
            return null;
        }

        /// <summary>
        /// Builds a money row; bonusItem must be a BonusMoneyInfo, otherwise the as-cast gives
        /// null. The multiplier applies only when hasMultiplier is true and the money type is
        /// scalable, and this screen passes false, so the factor is 1. With factor 1.5, an
        /// UnconstrainedValue of 10.7 shows as 16.
        /// </summary>
        public static RewardItemBase.RewardData GetRewardData(BonusLogItem bonusItem, UserInfo userInfo, bool hasMultiplier = false)
        {
            var multiplier = userInfo.GetCurrentRewardMultiplier();
            var bonusMoneyInfo = (bonusItem as BonusMoneyInfo);
            var currentMultiplier = bonusMoneyInfo.MoneyType.Scalable && hasMultiplier ? multiplier : 1;
            var userValue = GetPrevUserMoneyCount(bonusMoneyInfo, userInfo, currentMultiplier);
            var reward = new RewardItemBase.RewardData(
                bonusMoneyInfo.MoneyType,
                Mathf.FloorToInt(bonusMoneyInfo.UnconstrainedValue * currentMultiplier),
                Mathf.FloorToInt(bonusMoneyInfo.PreciseValue * currentMultiplier),
                userValue,
                userInfo);
            return reward;
        }

        /// <summary>
        /// Uses PrevValue when it is present. Otherwise it derives the old balance from the current
        /// one: 100 owned with Value 30 at factor 1 gives 70, and the result is never below 0.
        /// </summary>
        public static int GetPrevUserMoneyCount(BonusMoneyInfo bonusMoneyInfo, UserInfo userInfo, float currentMultiplier = 1)
        {
            if (bonusMoneyInfo.PrevValue == null)
            {
                var userMoneyCount = userInfo.GetMoneyCount(bonusMoneyInfo.MoneyType.Code.ToString());
                return Mathf.Max(0, userMoneyCount - Mathf.FloorToInt(bonusMoneyInfo.Value * currentMultiplier));
            }
            
            return bonusMoneyInfo.PrevValue.Value;
        }

        /// <summary>
        /// Every medal row shows the same pre-fight count, current medals minus all medals from the
        /// fight, e.g. 120 - 20 = 100, even when several rows are listed.
        /// </summary>
        private RewardItemBase.RewardData GetNextMedalReward()
        {
            if (_medalRewards.Count == 0) return null;
            var medalsReward = _medalRewards[_medalRewards.Count - 1];
            _medalRewards.RemoveAt(_medalRewards.Count - 1);
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var moneyType = storage.MoneyTypes.FindValue(type => type.Code == AdminInfo.MONEY_CODE_MEDAL);
            var preValue = userInfo.GetMoneyCount(AdminInfo.MONEY_CODE_MEDAL.ToString());
            var userCount = Mathf.Max(0, preValue - _totalRewardedMedals);
            var reward = new RewardItemBase.RewardData(moneyType, medalsReward.Count, medalsReward.Count, userCount, userInfo)
            {
                Title = medalsReward.PhraseCode
            };
            return reward;
        }

        private bool ShouldDisplayItemReward(Item item)
        {
            // Companions and ids in _hiddenItemsId are filtered out when the list is built.
            return !item.IsCompanion() && !_hiddenItemsId.Contains(item.Id);
        }

        private void OnDestroy()
        {
            // Drops the command subscriptions so a destroyed screen no longer receives commands.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
