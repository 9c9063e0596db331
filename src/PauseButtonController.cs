/*
 * Drives the in-fight pause menu. It listens on the main command stream for game start, death,
 * respawn, game over, dialog screens, HUD state and app suspension, and keeps a permission flag
 * and a paused flag. Toggle requests go through ShowPauseScreen, which shows or hides the menu and
 * starts the SetPause coroutine. SetPause is the only place the paused flag changes; it tells the
 * sound, story and pause listeners and freezes time only in PvE. The menu also holds sound and
 * music toggles, a sensitivity slider saved in PlayerPrefs, and a mission exit whose route depends
 * on game mode and fight type.
 */
using System.Collections;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using BaseScene;
using GamePlay;
using GamePlay.Aiming;
using JetBrains.Annotations;
using Network;
using ServerData;
using ServerSide;
using Tools;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Time = ServerSide.Time;
using static Network.HudStateData;

public class PauseButtonController : MonoBehaviour
{
    public const string EVENT_SWITCH_SCREEN_STATE = "PauseButtonController.switchScreenState";
    public const string IS_ON_PARAMMETER = "isOn";

    public const string EVENT_PAUSE_STATE_CHANGED = "PauseController.PauseStateChanged";

    public GameObject PauseButton;
    public GameObject PauseScreen;

    [SerializeField]
    private Animator _soundCheckbox;

    [SerializeField]
    private Animator _musicCheckbox;

    [SerializeField]
    private Text _exitButton;
    
    [SerializeField] 
    private Slider _slider;

    [SerializeField] 
    private Text _sliderText;

    private readonly SoundSettingsStorage _soundSettings = new SoundSettingsStorage();

    /// <summary>
    /// True from game start until game over, and cleared while the local player is dead. It gates
    /// new pauses but not unpausing (see OnClick).
    /// </summary>
    private bool _allowPause;
    
    /// <summary>
    /// Written only by SetPause, after an end-of-frame wait, so it can lag behind the visible menu
    /// state.
    /// </summary>
    private bool _gameIsPaused;

    /// <summary>
    /// Stays null until the first HUD state arrives; while null, ShowPauseScreen does not block.
    /// </summary>
    private HudStateData _lastHudState;

    private CompositeDisposable _subscriptions;

    private GameMode _gameMode;

    private int _baseFightId;

    private LocalGameType _localGameType;

    private Storage _storage;
    
    private void Awake()
    {
        // The null-coalescing assignment fetches storage only when none is held, so Awake and
        // OnEnable can both run it.
        _storage = _storage ?? (_storage = Storage.GetStorage());
    }

    void OnEnable()
    {
        _subscriptions = new CompositeDisposable
                             {
                                 CommandsStreams.Main.Subscribe("Connector.startGame", new Callback<StartGameData>(OnStartGame)),
                                 CommandsStreams.Main.Subscribe("Connector.dead", new Callback<DeathData>(OnDead)),
                                 CommandsStreams.Main.Subscribe("Connector.respawn", new Callback<RespawnData>(OnRespawn)), 
                                 CommandsStreams.Main.Subscribe("UIManager.screenOpened", new Callback<ScreenType>(OnScreenOpened)),
                                 CommandsStreams.Main.Subscribe("UIManager.screenClosed", new Callback<ScreenType>(OnScreenClosed)),
                                 CommandsStreams.Main.Subscribe(EVENT_SWITCH_SCREEN_STATE, new Callback(OnClick)),
                                 CommandsStreams.Main.Subscribe("Connector.hudStateChanged", new Callback<HudStateData>(OnHudStateChanged)),
                                 CommandsStreams.Main.Subscribe("Connector.gameOver", new Callback<GameOverData>(OnGameOver)),
                                 CommandsStreams.Main.Subscribe<bool>("AuthServerBehaviour.applicationPause", OnApplicationPause)
                             };
        _storage = _storage ?? (_storage = Storage.GetStorage());
        FightSettings.SensitivityRange range = _storage.FightSettings.SensitivityMultiplierRange;
        // Maps the default sensitivity into 0..1 for the slider. For example, range 0.5..2 with
        // default 1.25 gives (1.25 - 0.5) / 1.5 = 0.5, shown as 50.
        float value = (PlayerAimingManager.GetDefaultSensitivityValue() - range.Min) / (range.Max - range.Min);
        
        _slider.value = value;
        _sliderText.text = Assets.Scripts.Common.Utils.F(GeneratorUtils.GetPhrase(_storage, "PauseScreen_Sens"),Mathf.RoundToInt(_slider.value * 100).ToString());
    }

    private void OnApplicationPause(bool isPaused)
    {
        bool isGamePvE = _gameMode == GameMode.PVE;
        
        // Only suspending the app opens the menu, and only in PvE while pausing is allowed.
        // Resuming the app leaves the game paused until the player closes the menu.
        if (_allowPause && isPaused && isGamePvE)
        {
            ShowPauseScreen(true);
        }
    }

    private void OnGameOver(GameOverData gameOverData)
    {
        _allowPause = false;
    }

    void OnHudStateChanged(HudStateData hudState)
    {
        _lastHudState = hudState;
    }
    
    void OnStartGame(StartGameData startGameData)
    {
        _localGameType = startGameData.GameType;
        _gameMode = startGameData.GameMode;
        _baseFightId = startGameData.BaseFightId;
        PauseButton.SetActive(true);
        _allowPause = true;

        // Terror fights label the exit button as surrender, matching ExitFromMission, which sends
        // a surrender or a forced loss for them.
        bool terror = _localGameType == LocalGameType.Terror;
        _exitButton.text = GeneratorUtils.GetPhrase(_storage, terror ? "Popup_FightExit_Surrender" : "Exit_title");
    }
    
    void OnDead(DeathData deathData)
    {
        Unit unit = Unit.GetPlayerUnit();
        // Only events carrying the local player's unit id change the permission; with no player
        // unit, nothing changes.
        if (unit != null && unit.Id == deathData.PlayerId)
        {
            _allowPause = false;
        }
    }

    void OnRespawn(RespawnData respawnData)
    {
        Unit unit = Unit.GetPlayerUnit();
        if (unit != null && unit.Id == respawnData.PlayerId)
        {
            _allowPause = true;
        }
    }

    void OnScreenOpened(ScreenType screenType)
    {
        if (_allowPause && screenType == ScreenType.Dialog)
        {
            // A dialog pauses without showing the menu and passes false so music keeps playing;
            // the story is not paused here.
            StartCoroutine(SetPause(true, false));
        }
    }
    
    
    void OnScreenClosed(ScreenType screenType)
    {
        if (_allowPause && screenType == ScreenType.Dialog)
        {
            StartCoroutine(SetPause(false, true));
        }
    }
    
    void OnDisable()
    {
        // Flushes the sensitivity written by OnSliderValueChanged to disk before the subscriptions
        // are dropped.
        PlayerPrefs.Save();
        Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
    }
    
    [UsedImplicitly]
    public void OnClick()
    {
        // Once paused, the player can always unpause, even after death or game over have cleared
        // the permission.
        if (!_allowPause && !_gameIsPaused)
            return;

        ShowPauseScreen(!_gameIsPaused);
    }

    void ShowPauseScreen(bool paused)
    {
        // Blocks both opening and closing while the HUD reports any state other than Game.
        if (_lastHudState != null && _lastHudState.State != HudState.Game)
        {
            return;
        }
        
        PauseScreen.SetActive(paused);

        // Outside PvE, the menu's title is hidden through its animator.
        if (PauseScreen.activeSelf && _gameMode != GameMode.PVE)
        {
            PauseScreen.GetComponent<Animator>().SetBool("isHideTitle", true);
        }

        // Menu-driven pauses also pause music and the story, unlike dialog pauses.
        StartCoroutine(SetPause(paused, true, true));
    }

    [UsedImplicitly]
    public void ExitFromMission()
    {
        // PvP only opens the surrender popup and leaves the actual exit to it.
        if (_gameMode == GameMode.PVP)
        {
            UIManager.OpenScreen(ScreenType.SurrenderPopup);
        }
        else
        {
            CommandsStreams.Main.OnNext("StoryController.EventExitMission");

            // Terror fights and fights with a positive base fight id end as a loss: co-op sends a
            // surrender message to the connector, and other modes ask the server to force the
            // loss. Any other fight exits plainly.
            if (_localGameType == LocalGameType.Terror || _baseFightId > 0)
            {
                if (_gameMode == GameMode.COOP)
                {
                    CommandsStreams.Main.OnNext("Connector.sendMessage", (short)MessageType.Surrender, SurrenderingData.Create());
                }
                else
                {
                    CommandsStreams.Server.OnNext("Game.forceLooseGame");
                }
            }
            else
            {
                CommandsStreams.Main.OnNext("Connector.exit");
            }

            // Restores normal time, since a PvE pause sets the time scale to 0.
            UnityEngine.Time.timeScale = 1;
        }
    }
    
    [UsedImplicitly]
    public void OnSoundCheckbox()
    {
        _soundSettings.SetSoundState(!_soundSettings.GetSoundState());
        UpdateSoundSettings();
    }

    [UsedImplicitly]
    public void OnMusicCheckbox()
    {
        _soundSettings.SetMusicState(!_soundSettings.GetMusicState());
        UpdateSoundSettings();
    }

    private void UpdateSoundSettings()
    {
        _soundSettings.Write();
        UpdateView();
        CommandsStreams.Main.OnNext("SoundManager.UpdateSettings");
    }
    
    IEnumerator SetPause(bool pause, bool shouldPauseMusic = true, bool controlStory = false)
    {
        yield return new WaitForEndOfFrame();
        // The comparison runs after the end-of-frame wait. A request that matches the current
        // state stops here, so repeated pause or unpause requests send no duplicate events.
        if (_gameIsPaused == pause)
            yield break;

        _gameIsPaused = pause;

        if (!_gameIsPaused)
            CommandsStreams.Main.OnNext("SoundManager.UnPause");
        else
            CommandsStreams.Main.OnNext("SoundManager.Pause", shouldPauseMusic);
        
        // Pause-state events and time freezing are PvE only, so in other modes the game keeps
        // running behind the menu.
        if (_gameMode == GameMode.PVE)
            CommandsStreams.Main.OnNext(EVENT_PAUSE_STATE_CHANGED, _gameIsPaused);

        if (controlStory)
            CommandsStreams.Main.OnNext("StoryController.EventPauseStory", _gameIsPaused);

        if (_gameMode == GameMode.PVE)
            UnityEngine.Time.timeScale = _gameIsPaused ? 0.0f : 1.0f;
        
        UpdateView();
    }

    private void UpdateView()
    {
        // Re-reads stored settings so the checkboxes show what was just written; an unassigned
        // checkbox animator is skipped.
        _soundSettings.Read();
        if (_soundCheckbox) _soundCheckbox.SetBool(IS_ON_PARAMMETER, _soundSettings.GetSoundState());
        if (_musicCheckbox) _musicCheckbox.SetBool(IS_ON_PARAMMETER, _soundSettings.GetMusicState());
        
        FightSettings.SensitivityRange range = _storage.FightSettings.SensitivityMultiplierRange;
        float value = (PlayerAimingManager.GetDefaultSensitivityValue() - range.Min) / (range.Max - range.Min);
        
        _slider.value = value;
        _sliderText.text = Assets.Scripts.Common.Utils.F(GeneratorUtils.GetPhrase(_storage, "PauseScreen_Sens"),Mathf.RoundToInt(_slider.value * 100).ToString());
    }

    public void OnSliderValueChanged()
    {
        FightSettings.SensitivityRange range = _storage.FightSettings.SensitivityMultiplierRange;
        // Inverse of the mapping in OnEnable: slider 0.5 over range 0.5..2 gives Lerp = 1.25,
        // which is stored in PlayerPrefs and broadcast to the aiming code.
        float value = Mathf.Lerp(range.Min, range.Max, _slider.value);

        _sliderText.text = Assets.Scripts.Common.Utils.F(GeneratorUtils.GetPhrase(_storage, "PauseScreen_Sens"),Mathf.RoundToInt(_slider.value * 100).ToString());
        
        PlayerPrefs.SetFloat("playerAimingManager.PrefsPlayerSensitivity", value);
        CommandsStreams.Main.OnNext("PlayerAimingManager.EventPlayerSensitivityChanged", value);
    }
}
