/*
 * Shows the result screen after a base defence fight. InitWithContext pulls the accept data,
 * player id, game-over data, bonus log, fight stats and experience out of the screen context and
 * sets the animator's defeat flag. On a win it also fills the enemy info. It then starts the
 * delayed rating bar and publishes a BaseDefenceContext on the main command stream so
 * BaseWinnerShower can draw the player model into the background image. The stored bonus log and
 * defeat flag are read later by OnNextClick, which either exits at once or queues reward popups
 * and exits after them. The render texture built for the background goes back to the pool on
 * disable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Scheduler;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using ServerSide.Responces;
using UI.Screens.NewLeague;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.MissionRewards {
  [UiScreen(Type = ScreenType.BaseDefenceRewards)]
  public class BaseDefenceRewardsScreen : MonoBehaviour, IInitWithContext {
    [SerializeField]
    private Animator _screenAnimator;

    [SerializeField]
    private RawImage _background;

    [SerializeField, UsedImplicitly]
    private ExperienceBarEnemyBase _experienceBar;

    [SerializeField]
    private RatingProgressbar _ratingBar;

    [SerializeField]
    private BaseDefenceEnemyInfo _baseDefenceEnemyInfo;

    [SerializeField]
    private float _showingRatingDelay = 0.15f;

    private LightProbes _coreGameplayProbes;
    private BonusLogInfo _bonus;
    private bool _isDefeat;
    private RenderTexture _texture;

    private void Awake() {
      // Captures the light probes active when the screen wakes, so InitWithContext can put them
      // back before the model is shown.
      _coreGameplayProbes = LightmapSettings.lightProbes;
    }

    public void InitWithContext(object context) {
      AcceptData acceptData = Assets.Scripts.Common.Utils.GetFromContext<AcceptData>(context);
      string playerId = Assets.Scripts.Common.Utils.GetFromContext<string>(context);
      GameOverData gameOverData = Assets.Scripts.Common.Utils.GetFromContext<GameOverData>(context);
      BonusLogInfo bonus = Assets.Scripts.Common.Utils.GetFromContext<BonusLogInfo>(context);
      FightFinishInfo fightFinishInfo = Assets.Scripts.Common.Utils.GetFromContext<FightFinishInfo>(context);

      _bonus = bonus;

      // Any status other than Defeat is treated as a win on this screen.
      _isDefeat = gameOverData.CurrentStatus == GameOverData.Status.Defeat;
      _screenAnimator.SetBool("isDefeat", _isDefeat);
      if (!_isDefeat) {
        var settings = Storage.GetStorage().BaseDefenseSettings;
        var info = settings.FightId.EnemyBaseInfo;
        // The enemy panel gets the negated win rating, which is what the enemy base loses; with
        // WinRating 20 it receives -20.
        InitializeEnemyInfo(info, -settings.WinRating);
      }
      _experienceBar.Initialize(Assets.Scripts.Common.Utils.GetFromContext<ExperienceData>(context));

      StartCoroutine(ShowRatingProgressWithDelay(_showingRatingDelay, !_isDefeat));

      // Restores the probes captured in Awake.
      LightmapSettings.lightProbes = _coreGameplayProbes;
      SetTarget(_background);
      InitializeModel(acceptData,
                      playerId,
                      gameOverData,
                      fightFinishInfo);
    }

    private void InitializeModel(AcceptData acceptData,
                                 string playerId,
                                 GameOverData gameOverData,
                                 FightFinishInfo fightFinishInfo) {
      // Picks the weapon with the highest stat value from the fight, so stats {5:120, 9:300} give
      // 9. With no fight info or an empty stat table, it uses the player's first weapon.
      int weaponBestKey = fightFinishInfo != null && fightFinishInfo.WeaponStats.Count > 0 
                            ? fightFinishInfo.WeaponStats.OrderByDescending(i => i.Value).FirstOrDefault().Key
                            : acceptData.Players.Find(p => p.Id == playerId).FirstWeaponItemId;

      // First throws if no player in the accept data has this id.
      var player = acceptData.Players.First(p => p.Id == playerId);
      var context = GetContext(playerId, player, gameOverData, weaponBestKey);
      // BaseWinnerShower only receives this while it is enabled, because it subscribes in
      // OnEnable.
      CommandsStreams.Main.OnNext(BaseWinnerShower.EVENT_INITIALIZE, context);
    }

    private BaseDefenceContext GetContext(string ownerId, AcceptData.Player player, GameOverData gameOverData, int bestWeaponId) {
      return new BaseDefenceContext {
                                      WinStatus = gameOverData.CurrentStatus,
                                      OwnerId   = ownerId,
                                      Player    = player,
                                      Target    = _background,
                                      BestWeaponId = bestWeaponId
                                    };
    }

    private void InitializeEnemyInfo(ServerSide.EnemyBaseInfo info, int ratingDelta) {
      _baseDefenceEnemyInfo.Init(info, ratingDelta);
    }

    private void SetTarget(RawImage rawImage) {
      // The camera is activated but left disabled. Any previous texture is returned to the pool,
      // and a new one is created in the late update of the current frame through the scheduler.
      var _camera = UiCamera.GetUiCamera();
      _camera.gameObject.SetActive(true);
      _camera.enabled = false;
      TexturesPool.Instance.Release(ref _texture);

      System.Action action = () => { _texture = CameraTools.CreateRenderTexture(_camera, rawImage); };
      var lateUpdateAction = ScheduledActionFactory.CreateCurrentFrameAction(action);
      CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", lateUpdateAction);
    }

    private IEnumerator ShowRatingProgressWithDelay(float delay, bool isWin) {
      var user = UserInfo.GetUserInfo();
      var storage = Storage.GetStorage();
      var settings = storage.BaseDefenseSettings;
      var rating = user.Rating.CurrentValue;
      // On a win the gain is WinRating, or the PvP cap value once the rating is at or above the
      // cap. On a loss it is half of WinRating, never more than the current rating, so the rating
      // cannot drop below zero; WinRating 25 with rating 8 gives min(12, 8), a delta of -8.
      var winDelta = rating >= storage.PvpSettings.RatingCap
                       ? storage.PvpSettings.RatingCapValue
                       : settings.WinRating;
      var defeatDelta = -Mathf.Min(settings.WinRating / 2, rating);
      var ratingDelta = isWin ? winDelta : defeatDelta;
      var finalRating = rating + ratingDelta;
      var currentLeague = NewLeagueScreen.GetPlayerLeague(finalRating);
      var previousLeague = NewLeagueScreen.GetPrevLeague();
      // If the final rating maps to no league, the bar is never shown and the delay is skipped.
      if (currentLeague == null) {
        yield break;
      }
      yield return new WaitForSecondsRealtime(delay);
      _ratingBar.ShowProgress(currentLeague, previousLeague, finalRating, ratingDelta);
    }

    [UsedImplicitly]
    public void OnNextClick() {
      if (_isDefeat) {
        CommandsStreams.Main.OnNext("Connector.exit");
      } else {
        var screens = new List<UIManager.FlowScreenItem>();
        var rewards = new List<ServerData.Money.MoneyStruct>();
        var prevRewardsData = new Dictionary<int, int>();
        var helicopterCapacity = HelicopterUtils.GetHelicopterModifiedCapacity();
        // Every money bonus is capped at the modified helicopter capacity. Money codes must be
        // unique among the bonuses, because Dictionary.Add throws on a repeated key.
        foreach (var bonusItem in _bonus.Items.OfType<BonusMoneyInfo>()) {
          var code = bonusItem.MoneyType.Code;
          var value = Mathf.FloorToInt(bonusItem.Value);
          // A raw value of 150 with a capacity of 100 grants 100 and sets the exceeded flag, which
          // also switches the popup title.
          var realValue = Mathf.Min(value, helicopterCapacity);
          var warehouseCapacity = bonusItem.Value;
          rewards.Add(new ServerData.Money.MoneyStruct(Storage.GetStorage(), code, realValue) {
                                                                                      isHelicopterCapacityExceeded = (value > helicopterCapacity),
                                                                                      IsWarehouseExceeded = (warehouseCapacity == 0)});
          prevRewardsData.Add(code, PvePvpRewardScreen.GetPrevUserMoneyCount(bonusItem, UserInfo.GetUserInfo(), 1f));
        }
        var getResourceArgs = new GetResourcePopupArgs();
        if (rewards.Any(m => m.isHelicopterCapacityExceeded)) {
          getResourceArgs.Title = ResourcePopupTitle.HelicopterCapacityExceeded;
        }
        // The resource popup always comes first, an optional science popup may follow, and the
        // exit command runs once the whole flow has finished.
        screens.Add(new UIManager.FlowScreenItem(ScreenType.GetResourcePopup, Utils.WrapToContext(rewards, prevRewardsData, getResourceArgs), false));

        ShowScienceProgress(screens);
        UIManager.FlowScreens(screens, () => { CommandsStreams.Main.OnNext("Connector.exit"); });
      }
    }

    private void ShowScienceProgress(List<UIManager.FlowScreenItem> screens) {
      // The science popup needs a bonus log with items and at least one skill bonus coded SCIENCE;
      // the full list of skill bonuses is passed to it.
      var isFightOverride = _bonus != null &&
                            _bonus.Items != null;
      if (isFightOverride) {
        var skillBonuses = _bonus.Items.OfType<BonusSkillInfo>().ToList();
        var hasScience = skillBonuses.Any(bonus => bonus.Skill.Code == "SCIENCE");

        var isOpen = hasScience;
        if (isOpen) {
          screens.Add(new UIManager.FlowScreenItem(ScreenType.ScienceProgressPopup, Utils.WrapToContext(skillBonuses), false));
        }
      }
    }

    private void OnDisable() {
      // Returns the background texture to the pool when the screen is disabled.
      TexturesPool.Instance.Release(ref _texture);
    }
  }
}
