/*
 * Fills the mission info screen from a Mission passed as context: rewards, boss icon, requirement
 * and distance labels, fraction icon, and a row of level cells that shows progress through the
 * mission's fights. Cells come from two pools sized to the fight count and are laid out in list
 * order. When FocusLastFightController asks for it, the screen first shows the previous progress
 * and then animates the cells and level number forward. The rest of that sequence relies on the
 * methods marked UsedImplicitly and on the mecanim event stream. An integer "MissionState"
 * animator parameter picks the variant for unreachable, unfinished, too-high-level or normal
 * missions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using ServerData;
using ServerSide;
using JetBrains.Annotations;
using Tools;
using UI.Screens.Common;
using UI.Screens.FightPrepare;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
[UiScreen(Type = ScreenType.MissionInfo)]
public class MissionInfo : MonoBehaviour, IInitWithContext
{
    [SerializeField] private Text _titleLabel;
    [SerializeField] private Text _levelSizeFitterText;
    [SerializeField] private Text _currentMissionLevel;
    [SerializeField] private Text _currentMissionLevelFake;
    [SerializeField] private Text _missionsCount;
    [SerializeField] private RectTransform _uncompletedItem;
    [SerializeField] private MissionLevelItem _completedItem;
    [SerializeField] private Transform _uncompletedContainer;
    [SerializeField] private Transform _completedContainer;
    [SerializeField] private AnimationCurve _itemsAnimationDelayCurve;
    [SerializeField] private Text _levelLabel;
    [SerializeField] private Text _distanceLabel;
    [SerializeField] private Image _bossIcon;
    [SerializeField] private MissionInfoImage _missionInfoPicture;
    [SerializeField] private float _delayShowingNumbersAnimation = 0.83f;
    [SerializeField] private MissionRewardItem _rewardItem;
    [SerializeField] private RectTransform _rewardsGrid;
    [SerializeField] private EnemyContainer _enemyContainer;
    [SerializeField] private FractionSettings _fractionSettings;

    private CompositeDisposable _subscriptions;
    private Mission _mission;
    private ServerData.Fight.Battle _battle;
    private MonoBehaviourPool<MissionRewardItem> _rewardItemsPool;
    private Animator _animator;

    private MonoBehaviourPool<MissionLevelItem> _completedPool;
    private MonoBehaviourPool<RectTransform> _uncompletedPool;

    /// <summary>
    /// True when the current fight is the mission's final one; read for the animator flag and by
    /// the boss event handler.
    /// </summary>
    private bool _isLast;
    
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _completedPool = new MonoBehaviourPool<MissionLevelItem>(_completedItem, _completedContainer);
        _uncompletedPool = new MonoBehaviourPool<RectTransform>(_uncompletedItem, _uncompletedContainer);
    }

    private void OnEnable()
    {
        // Reapplies the last computed flag, since the object may be enabled again after
        // InitWithContext ran.
        _animator.SetBool("isLast", _isLast);
        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<string, GameObject>("MecanimEventBroadcaster.MecanimEvent", OnMechanimEvent)
        };
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    public void InitWithContext(object context)
    {
        _mission = Utils.GetFromContext<Mission>(context);
        UserInfo userInfo = AuthServer.Get().UserInfo.CurrentValue;
        // Both the mission and the logged-in user's info are needed; without either, the screen
        // logs an error and keeps its previous content.
        bool isMission = _mission != null && userInfo != null;
        if (!isMission)
        {
            Debug.LogError("bug, it's not mission");
            return;
        }

        ShowRewards(_mission);

        InitializeStaticInformation(userInfo);
        int missionsCount = _mission.Fights.Count;
        int indexFightGlobePoint = _mission.GetCurrentFightIndex(userInfo);
        ShowLevelInformation(indexFightGlobePoint, missionsCount);
        // If no icon is listed for the mission's fraction, Find returns null and the image keeps
        // its previous sprite.
        FractionIcons.FractionIcon fractionIcon = _fractionSettings.FractionIcons.Icons.Find(
            icon => icon.FractionId == _mission.Fraction.Id);
        if (fractionIcon != null)
        {
            _fractionSettings.Image.sprite = fractionIcon.Sprite;
        }
    }

    private void ShowLevelInformation(int currentLevel, int levelsCount)
    {
        ReadOnlyCollection<MissionLevelItem> missions = _completedPool.UsedItems;
        // This must run before the placeholder loop below, which adds one uncompleted placeholder
        // per level cell.
        SetLevelItemsCount(missions, levelsCount);
       
        SetAllLevelsNotPassed(missions);
        
        _uncompletedPool.ReleaseAll();
        for (var i = 0; i < missions.Count; i++)
        {
            _uncompletedPool.Take();
        }
        _missionsCount.text = levelsCount.ToString();

        // Example: with 5 fights and index 4, the mission is on its last fight.
        _isLast = currentLevel + 1 == levelsCount;
        if (FocusLastFightController.NeedAnimateMissionProgress)
        {
            // The flag is consumed so the progress animation plays once; isLast is held off until
            // SetAnimatorIsLastFlag restores it.
            FocusLastFightController.NeedAnimateMissionProgress = false;
            _animator.SetBool("isLast", false);
            // The cells first show the state before the last win: with index 2, cell 0 is
            // completed and cell 1 is current, the label reads "2" and the fake label "3"; index 0
            // stays at cell 0.
            int completedMission = Mathf.Max(0, currentLevel - 1);
            SetPassedState(missions, completedMission);
            missions[completedMission].SetState(MissionLevelItem.State.Current, false);
           
            _currentMissionLevel.text = currentLevel.ToString();
            // The fake label carries the new number, which SetNextLevelAndShowBossAnimation later
            // copies into the real label.
            _levelSizeFitterText.text = (_currentMissionLevelFake.text = (currentLevel + 1).ToString());
            StartCoroutine(AnimateItems(missions, currentLevel, levelsCount));
            StartCoroutine(AnimateNumber());
        }
        else
        {
            _animator.SetBool("isLast", _isLast);
            SetPassedState(missions, currentLevel);
            // Expects the index to be below the fight count; earlier cells are completed and this
            // one is current, shown 1-based, so index 2 reads "3".
            missions[currentLevel].SetState(MissionLevelItem.State.Current, false);
            _levelSizeFitterText.text = (_currentMissionLevelFake.text = (currentLevel + 1).ToString());
            _currentMissionLevel.text = (currentLevel + 1).ToString();
        }
    }

    private IEnumerator AnimateItems(IList<MissionLevelItem> items, int currentLevel, int levelsCount)
    {
        // The divisor is kept at least 1 so short missions still give a defined curve position;
        // with 6 fights it is 4, and the curve is sampled at 0, 0.25, 0.5 and so on.
        int maxLevel = Mathf.Max(1, levelsCount - 2);
        for (var i = 0; i < currentLevel; i++)
        {
            items[i].SetState(MissionLevelItem.State.Completed, true);
            float delay = _itemsAnimationDelayCurve.Evaluate((float)i/ maxLevel);
            yield return new WaitForSeconds(delay);
        }
        // After every earlier cell plays its completed transition, the current cell plays its own,
        // which also raises the progress sound.
        items[currentLevel].SetState(MissionLevelItem.State.Current, true);
    }

    private IEnumerator AnimateNumber()
    {
        yield return new WaitForSeconds(_delayShowingNumbersAnimation);
        _animator.SetTrigger("AnimateNumber");
    }
    

    private void SetAllLevelsNotPassed( IList<MissionLevelItem> items)
    {
        for (var i = 0; i < items.Count; i++)
        {
            items[i].SetState(MissionLevelItem.State.Uncompleted, false);
        }
    }

    private void SetPassedState( IList<MissionLevelItem> items,  int countPassed)
    {
        for (var i = 0; i < countPassed; i++)
        {
            items[i].SetState(MissionLevelItem.State.Completed, false);
        }
    }

    /// <summary>
    /// Takes or releases cells so their count matches the fight count, releasing from the end, then
    /// puts their transforms in list order so the layout follows it.
    /// </summary>
    private void SetLevelItemsCount(IList<MissionLevelItem> levelItems, int levelsCount)
    {
        if (levelItems.Count < levelsCount)
        {
            for (var i = levelItems.Count; i < levelsCount; i++)
            {
                _completedPool.Take();
            }
        }
        else if (levelItems.Count > levelsCount)
        {
            for (var i = levelItems.Count - 1; i >= levelsCount; i--)
            {
                _completedPool.Release(levelItems[i]);
            }
        }

        for (var i = 0; i < levelItems.Count; i++)
        {
            levelItems[i].transform.SetAsLastSibling();
        }
    }

    private void InitializeStaticInformation(UserInfo userInfo)
    {
        _bossIcon.sprite = AtlasManager.Load(_mission.BossIcon);
        Storage storage = Storage.GetStorage();
        var userLevel = userInfo.Level.CurrentValue;
        _levelLabel.text = Utils.F(
            GeneratorUtils.GetPhrase(storage, "ReactorReqText"),
            _mission.LevelMin);
        int maxDistance = ServerData.HelicopterUtils.GetHelicopterModifiedDistance();
        float targetDistance = _mission.Point.Distance;
        _distanceLabel.text = Utils.F(
            GeneratorUtils.GetPhrase(storage, "MissionInfoDistanceValue"), 
            targetDistance);

        // A distance beyond the helicopter's modified range marks the mission unreachable, which
        // also changes the picture.
        bool isUnreachableDistance = targetDistance > maxDistance;
        _missionInfoPicture.SetSprite(AtlasManager.Load(_mission.Picture), isUnreachableDistance);

        
        // The first match wins: unreachable distance, then not production ready, then level too
        // low.
        AnimatorState state = AnimatorState.Default;
        if (isUnreachableDistance)
        {
            state = AnimatorState.UnreachebaleDistance;
        }
        else if (!_mission.ProductionReady)
        {
           state = AnimatorState.NoMoreContent;
        }
        else if (_mission.LevelMin > userLevel)
        {
            state = AnimatorState.NeedLevel;
        }

        _animator.SetInteger("MissionState", (int)state);
        
        _titleLabel.text = _mission.Title;
        
        int fightIndex = _mission.GetCurrentFightIndex(userInfo);
        // Kept so ShowOrHideEnemies can show the enemies of the current fight.
        _battle = _mission.GetBattle(fightIndex);
    }

    private void ShowRewards(Mission mission)
    {
        if (_rewardItemsPool == null)
        {
            _rewardItemsPool = new MonoBehaviourPool<MissionRewardItem>(_rewardItem, _rewardsGrid);
        }
        
        _rewardItemsPool.ReleaseAll();

        if (mission != null && mission.BonusWin != null)
        {
            // At most three rewards are shown, and each is placed at its element index so the grid
            // keeps element order.
            int itemsCount = Mathf.Min(3, mission.BonusWin.Elements.Count);
            for (int i = 0; i < itemsCount; i++)
            {
                ServerData.Bonuses.Element moneyElement = mission.BonusWin.Elements[i];
                MissionRewardItem rewardItem = _rewardItemsPool.Take();
                rewardItem.transform.SetSiblingIndex(i);
                rewardItem.Initialize(moneyElement);
            }
        }
    }

    /// <summary>
    /// These values are sent as integers to "MissionState", so their order sets the animator
    /// values: Default 0, NeedLevel 1, UnreachebaleDistance 2, NoMoreContent 3.
    /// </summary>
    private enum AnimatorState
    {
        Default,
        NeedLevel,
        UnreachebaleDistance,
        NoMoreContent
    }
    
    private void OnMechanimEvent(string eventName, GameObject sender)
    {
        // Only the last fight reacts to the "ShowBossAnimation" event, by firing the "LastBoss"
        // trigger.
        if(_isLast && eventName == "ShowBossAnimation")
        {
            _animator.SetTrigger("LastBoss");
        }
    }

    [UsedImplicitly]
    public void SetNextLevelAndShowBossAnimation()
    {
        // Replaces the shown level with the number prepared in the fake label.
        _currentMissionLevel.text = _currentMissionLevelFake.text;
    }

    [UsedImplicitly]
    public void SetAnimatorIsLastFlag()
    {
        _animator.SetBool("isLast", _isLast);
    }

    [UsedImplicitly]
    public void ShowOrHideEnemies()
    {
        TerrorInfoScreen.ShowOrHideEnemies(_battle, _animator, _enemyContainer, this);
    }

    [System.Serializable]
    public class FractionSettings
    {
        public FractionIcons FractionIcons;
        public Image Image;
    }
}
}
