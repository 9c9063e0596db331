/*
 * Drives battle HUD visibility and the end-of-fight flow. While enabled, it subscribes to
 * connector, auth server and UI events on the main command stream and collects the game mode,
 * player id, fight finish info, bonus logs, PvP time left and per-weapon experience gains. On game
 * over it hides the HUD and fades the music. It then waits until enough server data has arrived
 * and the game over controller allows it, and opens the reward screen chosen from mode and
 * outcome. OnEnable must run before the user info callback, which adds to the same disposable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Common.LegacyAnimator;

using GamePlay.Audio;
using GamePlay.GameOver;

using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;

using ServerData;

using Facebook.Unity;

using UI.Screens.SplashScreen;
using UnityEngine;

using Network;

using Network.Client;

using Yarx;

using Utils = Assets.Scripts.Common.Utils;

public class ScreenManager : MonoBehaviour
{
    /// <summary>
    /// Command names that other code publishes to reach this manager or listens on; the state
    /// change event carries the HUD's new visibility.
    /// </summary>
    public const string EVENT_HUD_SET_VISIBLE = "ScreenManager.EventHudSetVisible";
    public const string EVENT_SET_LOCAL_REWARDS = "ScreenManager.EventSetLocalRewards";
    public const string EVENT_PREDICTED_BONUS_RECEIVED = "ScreenManager.EventPredictedBonusReceived";
    public const string EVENT_HUD_STATE_CHANGED = "ScreenManager.EventHudStateChanged";
    [SerializeField]
    private LegacyAnimator _hud;

    [Space]
    [SerializeField]
    private SoundFader _victorySoundFader;
    [SerializeField]
    private SoundFader _defeatSoundFader;

    private CompositeDisposable _subscriptions;
    private GameMode _gameMode;
    private FightFinishInfo _fightFinishInfo;
    private BonusLogInfo _bonusLogInfo;
    private AcceptData _acceptData;
    /// <summary>
    /// Experience gained per weapon during this fight, filled from weapon experience change deltas
    /// or from locally computed rewards, and later filtered to the fraction's last weapons.
    /// </summary>
    private readonly Dictionary<WeaponInfo, int> _weaponExpValues = new Dictionary<WeaponInfo, int>();

    private string _currentPlayerId;
    private int _secondsLeft;
    private Storage _storage;
    private PredictedMissionBonus _lastPredictedMissionBonus;
    private GameOverData _gameOverData;
    /// <summary>
    /// User experience captured on enable; the reward screen reports current experience minus this
    /// value.
    /// </summary>
    private int _startExp;

    private void OnEnable()
    {

        // Reset on every enable; later checks treat an empty Items list as no bonus received yet.
        _bonusLogInfo = new BonusLogInfo();

        var commandSubject = CommandsStreams.Main;

        _subscriptions = new CompositeDisposable()
        {
            commandSubject.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
            commandSubject.Subscribe("Connector.closeGame", OnCloseGame),
            commandSubject.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
            commandSubject.Subscribe<StartGameData>("Connector.startGame", OnStartGame),
            commandSubject.Subscribe<GameMode>("Connector.connect", OnConnect),
            commandSubject.Subscribe<FightFinishInfo>("AuthServer.FightFinish", OnAuthFightFinish),
            commandSubject.Subscribe<BonusLogInfo>("AuthServer.BonusLogInfo", OnBonusLogInfo),
            commandSubject.Subscribe<BonusLogInfo>("AuthServer.CompleteBonusLogInfo", OnBonusLogInfo),
            commandSubject.Subscribe<PredictedMissionBonus>(EVENT_PREDICTED_BONUS_RECEIVED, OnReceivedPredictedBonus),
            commandSubject.Subscribe<bool>(EVENT_HUD_SET_VISIBLE, OnHudSetVisible),
            commandSubject.Subscribe("PvePvpRewardScreen.EventDataClick", OnDataButtonClick),
            commandSubject.Subscribe<TimerData>("Connector.pvpTimer", OnTimer),
            commandSubject.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChanged),
            commandSubject.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
            commandSubject.Subscribe<ILocalGame, PlayerStatistics>(EVENT_SET_LOCAL_REWARDS, OnSetLocalRewards)
        };

        // Requests user info through a callback; OnUserInfo adds to _subscriptions, so the
        // disposable must already exist here.
        CommandsStreams.Main.OnNext<System.Action<UserInfo>>("AuthServerBehaviour.getUserInfo", OnUserInfo);
        _startExp = ServerSide.UserInfo.GetUserInfo().Exp.CurrentValue;
    }

    private void OnReceivedPredictedBonus(PredictedMissionBonus lastPredictedMissionBonus)
    {
        _lastPredictedMissionBonus = lastPredictedMissionBonus;
    }

    private void OnTimer(TimerData data)
    {
        _secondsLeft = data.Timer;
    }

    private void OnHudStateChanged(HudStateData data)
    {
        SetHudState(data.Interactable);
    }

    private void OnHudSetVisible(bool visible)
    {
        // Once fight finish info has arrived, visibility requests are ignored, so the HUD stays as
        // the end-of-fight flow left it.
        if (_fightFinishInfo != null)
            return;
        SetHudState(visible);
    }

    private void OnBonusLogInfo(BonusLogInfo newBonusLogInfo)
    {
        // Once the predicted bonus has been adopted as the current log, later server bonus logs
        // are not merged into it.
        if (_lastPredictedMissionBonus != null && _bonusLogInfo == _lastPredictedMissionBonus.Bonus)
            return;

        _bonusLogInfo = BonusLogInfo.TryCreateUnitedBonusLog(_bonusLogInfo, newBonusLogInfo);
    }

    private void OnAuthFightFinish(FightFinishInfo fightFinishInfo)
    {
        _fightFinishInfo = fightFinishInfo;
    }

    private void OnConnect(GameMode mode)
    {
        _gameMode = mode;
    }

    private void OnDisable()
    {
        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
            _subscriptions = null;
        }
    }

    private void OnUserInfo(UserInfo userInfo)
    {
        IEnumerable<WeaponInfo> lastSelectedWeapons = userInfo.LastSelectedWeapons.GetAllLastSelectedWeapons();

        foreach (WeaponInfo weaponInfo in lastSelectedWeapons)
        {
            Yarx.Subjects.UnityBehavior<int> behaviorSubject = weaponInfo.Data.WeaponExperience;
            WeaponInfo localWeaponInfo = weaponInfo;
            // Each change of a weapon's experience records only the latest difference, e.g. 120
            // after 100 stores 20, replacing any earlier entry.
            _subscriptions.Add(behaviorSubject.Subscribe((int current, int prev) =>
            {
                _weaponExpValues[localWeaponInfo] = current - prev;
            }));
        }

        SplashScreenContext cached = userInfo.CachedSplashScreenContext;
        CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", cached.ScreenType, false, Utils.WrapToContext(cached.Create(true).Concat(1f).Concat(1)));
        _storage = Storage.GetStorage();
    }

    void Start()
    {
        SetHudState(false);
    }


    private void OnContentLoad(AcceptData data)
    {
        this._acceptData = data;
        _currentPlayerId = _acceptData.PlayerId;
    }

    private void OnCloseGame()
    {
        SetHudState(false);
    }

    private void OnRespawn(RespawnData data)
    {
        if (data.PlayerId == Unit.GetPlayerUnit().Id)
        {
            SetHudState(true);
        }
    }

    private void OnGameOver(GameOverData data)
    {
        // Relies on OnUserInfo having run first, since _storage is assigned only there.
        ILocalGame localGame = _storage.GetLocalGame(data.LocalGameId);
        _gameOverData = data;
        // Base defence test games skip the reward screen and leave the fight after three seconds.
        if (localGame.IsBaseDefenceTest())
        {
            StartCoroutine(WaitAndExit());
        }
        else
        {
            SetHudState(false);
            StartCoroutine(ShowRewardScreen(data));
        }
    }

    private IEnumerator WaitAndExit()
    {
        yield return new WaitForSeconds(3f);
        CommandsStreams.Main.OnNext("Connector.exit");
    }

    private IEnumerator ShowRewardScreen(GameOverData gameOverData)
    {
        // The resurrect screen is closed for anything except a non-PvP defeat.
        if (gameOverData.CurrentStatus != GameOverData.Status.Defeat || gameOverData.Mode == GameMode.PVP)
        {
            UIManager.CloseScreen(ScreenType.Resurrect);
        }

        UserInfo userInfo = UserInfo.GetUserInfo();

        ScreenType type = GetGameOverScreenType(gameOverData, userInfo);


        // Swapping in the predicted bonus before the waits lets a matching prediction stand in for
        // a server bonus log that has not arrived.
        TryUsePredictedBonus(gameOverData);

        CommandsStreams.Main.OnNext("SoundManager.FadeMusicOut");

        if (gameOverData.CurrentStatus == GameOverData.Status.Victory)
        {
            _victorySoundFader.StartFadeIn();
        }
        else
        {
            _defeatSoundFader.StartFadeIn();
        }
        // Except for a mission defeat, waits until either fight finish info or some bonus log
        // items arrive.
        while (type != ScreenType.MissionDefeat &&
               (_fightFinishInfo == null && _bonusLogInfo.Items.Count == 0))
            yield return null;
        // PvP additionally needs both fight finish info and bonus items before going on.
        while (_gameMode == GameMode.PVP &&
               (_fightFinishInfo == null || _bonusLogInfo.Items.Count == 0))
            yield return null;

        int gameId = gameOverData.LocalGameId;

        ILocalGame localGame = _storage.GetLocalGame(gameId);

        while (!GameOverController.CanShowRewardScreen())
            yield return null;

        yield return null;

        // User experience is the gain since enable, e.g. 1500 now after 1200 at enable gives 300.
        var experienceData = new ExperienceData()
        {
            UserExperience = userInfo.Exp.CurrentValue - _startExp,
            WeaponExperience = GetWeaponExperience(localGame, userInfo)
        };

        UIManager.CloseScreen(ScreenType.ResultPvp);

        // A non-PvP, non-base-defence defeat opens no reward screen here.
        if (_gameMode == GameMode.PVP || type == ScreenType.BaseDefenceRewards ||
            gameOverData.CurrentStatus == GameOverData.Status.Victory)
        {
            // The main camera switches to the cutscene field of view before the reward screen
            // opens.
            Camera.main.fieldOfView = _storage.FightSettings.CutsceneFov;
            var context = Utils.WrapToContext(gameOverData, _acceptData, _currentPlayerId, _fightFinishInfo, experienceData, _bonusLogInfo, localGame);
            UIManager.OpenScreen(type, context, false);
        }
    }

    private Dictionary<WeaponInfo, int> GetWeaponExperience(ILocalGame localGame, UserInfo userInfo)
    {
        Fractions fraction = localGame.GetFraction();
        List<WeaponInfo> weapons = fraction.GetLastWeapons(userInfo);
        // Only weapons in the fraction's last weapons list that have recorded gains are kept; the
        // others are dropped rather than reported as zero.
        Dictionary<WeaponInfo, int> weaponExperience = weapons.Where(weapon => _weaponExpValues.ContainsKey(weapon)).
                                                               ToDictionary(weapon => weapon, weapon => _weaponExpValues[weapon]);
        return weaponExperience;
    }

    private void TryUsePredictedBonus(GameOverData data)
    {
        bool shouldUsePredictedBonus = ShouldUsePredictedBonus(data);
        if (shouldUsePredictedBonus)
        {
            _bonusLogInfo = _lastPredictedMissionBonus.Bonus;
        }
    }

    private bool ShouldUsePredictedBonus(GameOverData data)
    {
        bool bonusIsReceived = _bonusLogInfo.Items.Count > 0;
        // A prediction counts only when it has a bonus and its mission id equals the finished
        // local game id, and it is used only when no server bonus items exist yet.
        bool predictionExists = _lastPredictedMissionBonus != null && _lastPredictedMissionBonus.Bonus != null && _lastPredictedMissionBonus.MissionId == data.LocalGameId;

        bool result = !bonusIsReceived && predictionExists;

        return result;
    }


    private ScreenType GetGameOverScreenType(GameOverData data, UserInfo userInfo)
    {
        // PvP returns at once without looking up the local mission.
        if (_gameMode == GameMode.PVP)
        {
            return ScreenType.ApplicationPermissions;
        }
        ILocalGame localGame = null;

        // The mission comes back through a callback on the command stream; localGame stays null
        // unless a handler calls it before OnNext returns.
        CommandsStreams.Main.OnNext<System.Action<ILocalGame>>("Server.getLocalMission", game => localGame = game);
        if (localGame != null && localGame.GetPveType() == LocalGameType.BaseDefence)
        {
            return ScreenType.BaseDefenceRewards;
        }
        // Defeat is checked after base defence, so a base defence defeat still gets the base
        // defence reward screen.
        if (data.CurrentStatus == GameOverData.Status.Defeat)
        {
            return ScreenType.MissionDefeat;
        }
        if (_gameMode == GameMode.COOP)
        {
            return userInfo.CoopInformation.IsHost ? ScreenType.CoopScreen : ScreenType.CoopScreenMember;
        }
        // Mission and Mine share the new mission reward screen; every other PvE type gets the
        // terror rewards screen.
        switch (localGame.GetPveType())
        {
            case LocalGameType.Mission:
            case LocalGameType.Mine:
                return ScreenType.MissionRewardPveNew;
            default:
                return ScreenType.TerrorRewardsPve;
        }
    }

    private void OnStartGame(StartGameData data)
    {
        CommandsStreams.Main.OnNext("SoundManager.FadeAllIn");
        CommandsStreams.Main.OnNext("SplashScreen.blendOut");
        ILocalGame localGame = null;
        CommandsStreams.Main.OnNext<System.Action<ILocalGame>>("Server.getLocalMission", game => localGame = game);

        UI.ConsoleManager.SampleTime("Local game was started");
        // Fight start is reported to the auth server for every local game except base defence
        // tests.
        if (!localGame.IsBaseDefenceTest())
        {
            var command = new StartedFightCommand(data, localGame, UserInfo.GetUserInfo());
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }
    }

    private void SetHudState(bool value)
    {
        // The flag is inverted, so a visible HUD means isHidden is false; the new state is also
        // broadcast.
        _hud.SetBool("isHidden", !value);
        CommandsStreams.Main.OnNext(EVENT_HUD_STATE_CHANGED, value);
    }

    /// <summary>
    /// Works only in PvP; opens the PvP results screen with the accept data and seconds left,
    /// passing true where the data button passes false.
    /// </summary>
    public void OnStatsClick()
    {
        if (_gameMode != GameMode.PVP)
            return;
        object context = Utils.WrapToContext(_acceptData, _secondsLeft);
        CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.PvpResults, true, context);
    }

    private void OnDataButtonClick()
    {
        if (_gameMode != GameMode.PVP)
            return;
        object context = Utils.WrapToContext(_acceptData, _fightFinishInfo, _secondsLeft);
        CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.PvpResults, false, context);
    }

    private void OnSetLocalRewards(ILocalGame localGame, PlayerStatistics playerStatistics)
    {
        // Local rewards apply only when the predicted bonus would be used for the last game over,
        // so OnGameOver must already have stored _gameOverData.
        if (ShouldUsePredictedBonus(_gameOverData))
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            int rowExperience = FightFinishRewardHelper.GetUserExp(localGame);
            // The helper increases and clamps the raw fight experience before it is pushed into
            // the user's experience value.
            int rowExperienceWithClamp = GamePlay.BattleHUD.ExperienceHelper.GetIncreasedExperienceWithClamp(rowExperience);
            userInfo.Exp.OnNext(rowExperienceWithClamp);

            Dictionary<int, int> weaponExperience = FightFinishRewardHelper.GetWeaponExp(localGame, playerStatistics);
            foreach (KeyValuePair<int, int> weaponExperienceKeyValuePair in weaponExperience)
            {
                // Weapon ids from the reward map are matched against all of the user's weapons,
                // and each gain overwrites any recorded delta for that weapon.
                WeaponInfo weaponInfo = userInfo.AllWeapons.Find((weapon) => weapon.Id == weaponExperienceKeyValuePair.Key);
                _weaponExpValues[weaponInfo] = weaponExperienceKeyValuePair.Value;
            }
        }
    }
}
