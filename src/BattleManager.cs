/*
 * Runs the client side of a battle scene by reacting to named messages on the shared
 * CommandsStreams.Main stream instead of direct calls. OnEnable makes the subscriptions and
 * OnDisable disposes them, so handlers run only while the component is enabled; Awake and
 * OnDestroy own the resource manager, effect queue and jitter buffer. Loading goes from
 * asset-bundle data to bundle preload, then an additive scene load, then audio mixer and light
 * fix-ups, then a loaded report. Content load then tags the player and allies, reserves pooled HUD
 * objects and sends the ready message. Static helpers publish requests that the enabled instance
 * answers through callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.CutScenes;
using ServerData;
using GamePlay;
using GamePlay.BattleHUD;
using Network;
using Prototype.Rendering;
using ResourceManagment;
using ServerSide;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using Tools;
using UI;
using UI.Screens;
using UI.Screens.BaseMission;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Utils = Assets.Scripts.Common.Utils;
using GamePlay.Cameras;


public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Raised by SendReady one frame after content load, before the HUD pools are reserved and the
    /// ready message is sent.
    /// </summary>
    public const string EVENT_CONTENT_LOADED = "BattleManager.ContentLoaded";
    /// <summary>
    /// Request events in this group carry a callback, and the matching handler invokes it with the
    /// object this component owns, so callers need no reference to the component.
    /// </summary>
    public const string EVENT_GET_GUIROOT = "BattleManager.getGUIRoot";
    public const string EVENT_CREATE_DAMAGE_LABEL = "BattleManager.createDamageLabel";

    public const string EVENT_FIX_AUDIO_SOURCE = "BattleManager.FixAudioSource";
    public const string EVENT_FIX_AUDIO_SOURCES = "BattleManager.FixAudioSources";
    public const string EVENT_GET_SNIPER_SETTINGS = "BattleManager.EventGetSniperSettings";
    public const string EVENT_GET_BATTLE_SETTINGS = "BattleManager.EventGetBattleSettings";
    public const string EVENT_GET_LIGHT = "BattleManager.EventGetLight";

    /// <summary>
    /// Number of hit-point bar and player-tag instances that SendReady reserves in SharedPool.
    /// </summary>
    public const int RESERVE_COUNT = 20;
    public GameObject HpBarPrefab;
    public EmojiView EmojiPrefab;

    public GameObject GUIRoot;
    [SerializeField]
    private GameObject _pvpTagsPrefab;
    [SerializeField]
    private GameObject _afkPrefab;
    [SerializeField]
    private UnityEngine.Audio.AudioMixer _audioMixer;

    [SerializeField]
    private GamePlay.GrenadeAiming _grenadeAiming;

    [SerializeField]
    private GamePlay.SniperAimMagnetSettings _sniperAimMagnetSettings;

    [SerializeField]
    private GamePlay.BattleSettings _battleSettings;

    /// <summary>
    /// Holds every stream subscription made in OnEnable so that OnDisable can dispose them
    /// together.
    /// </summary>
    private Yarx.CompositeDisposable _subscriptions;

    /// <summary>
    /// Last hit-point bar created for each unit id; entries are overwritten but never removed, so
    /// OnSetHpBarState also checks that the stored bar is active and still shows the same unit id.
    /// </summary>
    private Dictionary<string, HpBar> _unitBars = new Dictionary<string, HpBar>();

    /// <summary>
    /// Set by PreparePlayerUnit during content load; CreateHpBar reads its Id, so it must be set
    /// before any bar is requested.
    /// </summary>
    private Unit _playerUnit;

    private ResourceManagment.IResourceManager _resourceManager;
    private CutScenePlayer _cutScenePlayer;
    private GamePlay.CutScenes.TimelineCutScenePlayer _timelineCutScenePlayer;

    private GamePlay.EffectQueue _effectQueue;
    private GamePlay.BulletJitterBuffer _bulletJitterBuffer;
    /// <summary>
    /// Shadowless light built by FixLight; it stays null when no ShadowSource light is found, and
    /// OnGetLight hands out whatever it holds.
    /// </summary>
    private Light _directionalLight;

    /// <summary>
    /// Emoji views parented under GUIRoot; AddEmojiView takes one for each non-bot unit on content
    /// load.
    /// </summary>
    private MonoBehaviourPool<EmojiView> _emojiViewPool;

    /// <summary>
    /// Publishes rather than calling OnFixAudioSource directly, so the source is only rerouted
    /// while an enabled instance is subscribed.
    /// </summary>
    private static void FixAudioSource(AudioSource audioSource)
    {
        CommandsStreams.Main.OnNext(EVENT_FIX_AUDIO_SOURCE, audioSource);
    }

    /// <summary>
    /// Lets any code route every audio source under a GameObject through this instance's mixer
    /// without holding a reference to it.
    /// </summary>
    public static void FixAudioSources(GameObject gameObject)
    {
        CommandsStreams.Main.OnNext(EVENT_FIX_AUDIO_SOURCES, gameObject);
    }

    /// <summary>
    /// Swaps the scene's shadow-source light for a fresh shadowless copy under the same transform.
    /// If no ShadowSource exists, the warning is logged and nothing is swapped.
    /// </summary>
    private void FixLight()
    {
        var shadowSource = FindObjectOfType<ShadowSource>();
        var light = shadowSource != null ? shadowSource.GetComponent<Light>() : null;
        if (light == null)
        {
            Debug.LogWarning("Cant find source light");
            return;
        }
        // The original light is disabled and later destroyed, so only the copy lights the scene;
        // type, colour and both intensities carry over, but shadows are forced off.
        light.enabled = false;
        var lightObject = new GameObject("Light");
        // worldPositionStays is false, so the new object takes the shadow source's own position
        // and rotation, which a directional light's direction comes from.
        lightObject.transform.SetParent(shadowSource.transform, false);
        _directionalLight = lightObject.AddComponent<Light>();
        _directionalLight.type = light.type;
        _directionalLight.color = light.color;
        _directionalLight.bounceIntensity = light.bounceIntensity;
        _directionalLight.intensity = light.intensity;
        _directionalLight.shadows = LightShadows.None;
        Destroy(light);
    }

    private void Awake()
    {
        // GUIRoot and EmojiPrefab must be assigned before Awake, because the pool parents its
        // views under GUIRoot.
        _emojiViewPool = new MonoBehaviourPool<EmojiView>(EmojiPrefab, GUIRoot.transform, 3);
        _resourceManager = ResourceManagerExt.CreateResourceManager(this);
        _bulletJitterBuffer = new GamePlay.BulletJitterBuffer();
        _effectQueue = new GamePlay.EffectQueue();
        // The main camera is registered with CameraCulling here and cleared again in OnDestroy.
        CameraCulling.Instance.SetCamera(Camera.main);
        var resolution = UI.QualitySettingsController.GetResolution(true);
        // Reserves two textures: one at the resolution returned by QualitySettingsController and
        // one at that value scaled by 0.5.
        Common.TexturesPool.Instance.Reserve(resolution, 1);
        Common.TexturesPool.Instance.Reserve(resolution*0.5f, 1);
    }

    private void OnDestroy()
    {
        // Releases what Awake created; the cut-scene players are released in OnDisable instead,
        // since OnEnable creates them.
        Utils.DisposeAndSetNull(ref _bulletJitterBuffer);
        Utils.DisposeAndSetNull(ref _effectQueue);
        Utils.DisposeAndSetNull(ref _resourceManager);
        CameraCulling.Instance.SetCamera(null);
    }

    private void OnEnable()
    {
        var subject = CommandsStreams.Main;
        // A disable/enable cycle rebuilds this whole set along with both cut-scene players.
        _subscriptions = new Yarx.CompositeDisposable
            {
                subject.Subscribe<AssetBundlesData>("Connector.assetsBundles", OnAssetBundlesData),
                subject.Subscribe<AcceptData>("Connector.contentLoad", OnContentLoad),
                subject.Subscribe<DestroyDestructibleData>("Connector.destroyDestructible", OnDestroyDestructable),
                subject.Subscribe<DamageDestructibleData>("Connector.damageDestructible", OnDamageDestructible),
                subject.Subscribe("Connector.closeGame", OnCloseGame),
                subject.Subscribe<string, bool>("HpBar.setState", OnSetHpBarState),
                subject.Subscribe<RespawnData>("Connector.respawn", OnRespawn),
                subject.Subscribe<UnitRunOutData>("Unit.RunOut", OnEventRunout),
                subject.Subscribe<Action<GameObject>>(EVENT_GET_GUIROOT, OnGetGUIRoot),
                subject.Subscribe<GameOverData>("Connector.gameOver", OnGameOver),
                subject.Subscribe<OfferResurrectData>("Connector.offerResurrect", OnOfferResurrect),
                subject.Subscribe<CoopInfo>("esrvConnection.coopSearch", OnCoopSearch),
                subject.Subscribe<AudioSource>(EVENT_FIX_AUDIO_SOURCE, OnFixAudioSource),
                subject.Subscribe<GameObject>(EVENT_FIX_AUDIO_SOURCES, OnFixAudioSources),
                subject.Subscribe<Action<SniperAimMagnetSettings>>(EVENT_GET_SNIPER_SETTINGS, OnEventGetSniperSettings),
                subject.Subscribe<Action<BattleSettings>>(EVENT_GET_BATTLE_SETTINGS, OnEventGetBattleSettings),
                subject.Subscribe<Action<Light>>(EVENT_GET_LIGHT, OnGetLight),
                subject.Subscribe<Unit>("Unit.showAfk", OnShowAfk),
            };

        _cutScenePlayer = new CutScenePlayer(Camera.main);
        _timelineCutScenePlayer = new TimelineCutScenePlayer();
        // The return value is discarded, so the call only brings the psi effect prefab into memory
        // ahead of use.
        Resources.Load<GameObject>(Storage.GetStorage().PsiSettings.PsiPotentialEffectPrefab);
    }

    private void OnGetLight(Action<Light> callback)
    {
        // May pass null if FixLight has not run or found no light.
        callback.SafeInvoke(_directionalLight);
    }

    private void OnShowAfk(Unit unit)
    {
        // Without an AFK prefab the request is ignored.
        if(_afkPrefab == null)
            return;
        // Instances come from SharedPool, which OnDisable clears.
        var instance = SharedPool.Instance.Get(_afkPrefab);
        instance.transform.SetParent(GUIRoot.transform, false);
        instance.GetComponent<AFKStatus>().Init(unit);
    }

    public static BattleSettings GetBattleSettings()
    {
        // The value comes from the enabled BattleManager's OnEventGetBattleSettings, which answers
        // with its serialized _battleSettings.
        return Utils.GetFromStream<BattleSettings>(EVENT_GET_BATTLE_SETTINGS, null);
    }

    private void OnEventGetBattleSettings(Action<BattleSettings> callback)
    {
        callback.Invoke(_battleSettings);
    }

    private void OnEventGetSniperSettings(Action<SniperAimMagnetSettings> callback)
    {
        callback.Invoke(_sniperAimMagnetSettings);
    }

    private void OnFixAudioSource(AudioSource audioSource)
    {
        if (audioSource == null)
        {
            return;
        }

        // Sources with no output group are left as they are.
        if (audioSource.outputAudioMixerGroup == null)
        {
            return;
        }

        var groupName = audioSource.outputAudioMixerGroup.name;
        // The group is matched by name in this scene's mixer and the first match wins. For
        // example, a source pointing at a group named "SFX" in another mixer is moved to this
        // mixer's first "SFX" match; with no match it stays unchanged.
        var foundGroup = _audioMixer.FindMatchingGroups(groupName).FirstOrDefault();
        if (foundGroup != null)
        {
            audioSource.outputAudioMixerGroup = foundGroup;
        }
    }

    private void OnFixAudioSources(GameObject prefab)
    {
        if (prefab == null)
        {
            return;
        }

        // Called without includeInactive, so sources on inactive children are not found and keep
        // their routing.
        var audioSources = prefab.GetComponentsInChildren<AudioSource>();
        foreach (var audioSource in audioSources)
        {
            OnFixAudioSource(audioSource);
        }
    }

    private void OnSetHpBarState(string unitId, bool shouldEnableBar)
    {
        // A bar counts as present only if one is recorded, its object is active in the hierarchy
        // and it still belongs to this unit id; if any check fails, the enable path creates a new
        // bar.
        var isBarOnTheScene =
            _unitBars.ContainsKey(unitId) &&
            _unitBars[unitId].gameObject.activeInHierarchy &&
            _unitBars[unitId].Unit.Id == unitId;

        if (shouldEnableBar)
        {
            // оно нам нужно - добавляем его, если его ещё нет
            if (!isBarOnTheScene)
            {
                var unit = Unit.GetUnit(unitId);
                // Passes ignoreImmortalFlag as true, so an explicit request shows a bar even for
                // an immortal unit; the other checks in CreateHpBar still apply.
                CreateHpBar(unitId, unit, true);
            }
        }
        // иначе - отключаем его (пока только для эвакуации)
        else if (isBarOnTheScene)
        {
            // The bar is only deactivated, and its dictionary entry stays.
            _unitBars[unitId].gameObject.SetActive(false);
        }
    }

    private void OnCoopSearch(CoopInfo coopInfo)
    {
        // Every coop search notification is answered with a cancel-invite command for that user;
        // success is ignored and errors are logged.
        var command = new CoopCancelInviteComand(coopInfo.UserId)
        {
            OnSuccess = (data) =>
            {
            },
            OnError = Debug.LogError
        };

        CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
    }

    private void OnGameOver(GameOverData data)
    {
        // Hides the whole battle HUD before the result is stored.
        GUIRoot.SetActive(false);

        var lastFightInfo = new LastFightInfo
        {
            GameMode = data.Mode,
            MissionId = data.LocalGameId,
            IsVictory = data.CurrentStatus == GameOverData.Status.Victory
        };

        LastFightInformation.SaveFightInfo(lastFightInfo);
        FocusLastFightController.SetFocusOnBaseFlag();
        // Receives the same info object that was just saved.
        UpgradeRecommendationScreenController.SetShowAtBaseFlag(lastFightInfo);
    }

    private void OnGetGUIRoot(Action<GameObject> callback)
    {
        callback.Invoke(GUIRoot);
    }

    private void OnAssetBundlesData(AssetBundlesData data)
    {
        // Client state moves to LoadingAssets here and to ReadyWaiting at the end of SceneLoaded.
        CommandsStreams.Main.OnNext("Connector.updateClientState", ConnectState.LoadingAssets);

        ConsoleManager.SampleTime("start loading assets");

        // Prefab registration is requested only while a networking client is active.
        if ((NetworkClient.active))
        {
            CommandsStreams.Main.OnNext("Server.registerPrefabs");
        }

        // The world centre is applied before any bundle or scene loads.
        GamePlay.Sync.WorldCenter.Update(data.WorldCenter);

        // The scene load starts only in the preload completion callback, and SceneLoaded starts
        // only after the additive load completes, so the three steps run strictly in order.
        _resourceManager.Preload(
            data.Bundles,
            () =>
                {
                    ConsoleManager.SampleTime("Start load scene " + data.SceneName);
                    _resourceManager.LoadScene(
                        data.SceneName,
                        LoadSceneMode.Additive,
                        () =>
                        StartCoroutine(SceneLoaded(data.SceneName)));
                });
    }

    private IEnumerator SceneLoaded(string sceneName)
    {
        // Waits for one fixed-update step and then one more frame before the scene is looked up
        // and made active.
        yield return new WaitForFixedUpdate();
        yield return null;

        var scene = SceneManager.GetSceneByName(sceneName);
        SceneManager.SetActiveScene(scene);
        ConsoleManager.SampleTime("Scene was loaded " + sceneName);
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so their sources
        // are rerouted too; each one goes through the stream to OnFixAudioSource.
        var items = Resources.FindObjectsOfTypeAll<AudioSource>();
        foreach (var audioSource in items)
        {
            FixAudioSource(audioSource);
        }

        FixLight();
        ConsoleManager.SampleTime("assets were loaded");
        // The loaded report is sent only after the audio and light fix-ups finish.
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", AssetBundlesLoadedData.MsgType,
                                    AssetBundlesLoadedData.Create("loaded"));
        CommandsStreams.Main.OnNext("Connector.updateClientState", ConnectState.ReadyWaiting);
    }

    void Update()
    {
        // Both are ticked once per frame until OnDestroy disposes them.
        _effectQueue.Update();
        _bulletJitterBuffer.Update();
    }

    void LateUpdate()
    {
        _cutScenePlayer.Update();
        _timelineCutScenePlayer.Update();
    }

    private void OnDisable()
    {
        // Runs on every disable, not only at game over, and before the pool clear and
        // unsubscription.
        FocusLastFightController.Save();
        // The null check covers a SharedPool instance that no longer exists; clearing drops the HP
        // bars, tags and AFK views this class took from it.
        if (SharedPool.Instance != null)
        {
            SharedPool.Instance.Clear();
        }
        _subscriptions.Dispose();
        Utils.DisposeAndSetNull(ref _cutScenePlayer);
        Utils.DisposeAndSetNull(ref _timelineCutScenePlayer);
    }

    private void OnDestroyDestructable(DestroyDestructibleData data)
    {
        // Only destructables under data.Id that are not yet destroyed receive the index.
        Destructable.ForeachNotDestructed(data.Id, destructable =>
        {
            destructable.DestroyObject(data.Index);
        });
    }

    private void OnDamageDestructible(DamageDestructibleData data)
    {
        Destructable.ForeachNotDestructed(data.Id, destructable =>
        {
            destructable.UpdateHealthIndicator(data.Health, data.Damage, data.Position);
        });

    }

    private void OnContentLoad(AcceptData data)
    {
        if (NetworkClient.active)
        {
            // Sleep is disabled during networked play and set back to the system setting in
            // OnCloseGame.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // The callback handles one unit per call. It marks the unit as an ally when the players
        // list holds an ally entry with its id, and as the player when its id equals
        // data.PlayerId. Every non-bot unit also gets an emoji view.
        CommandsStreams.Main.OnNext("Unit.getUnit", new Action<Unit>(
            unit =>
                {
                    unit.IsAlly = data.Players.Find(p => p.IsAlly && p.Id == unit.Id) != null;
                    if (data.PlayerId == unit.Id)
                        PreparePlayerUnit(unit);

                    if (!data.IsBot(unit.Id))
                        AddEmojiView(unit);
                }
            ));

        if (NetworkClient.active)
        {
            Debug.Log(string.Format("FightStarted type: {0}, scene: {1}", GameMode.PVP, data.SceneName));
        }

        StartCoroutine(SendReady());
    }

    private IEnumerator SendReady()
    {
        // One frame after content load, EVENT_CONTENT_LOADED goes out and the pools are reserved;
        // one frame after that, the ready message is sent and state moves to Play.
        yield return null;
        CommandsStreams.Main.OnNext(EVENT_CONTENT_LOADED);
        // Reserves RESERVE_COUNT (20) instances of each HUD prefab, so later respawns take
        // instances from the pool.
        SharedPool.Instance.Reserve(HpBarPrefab, RESERVE_COUNT, false);
        SharedPool.Instance.Reserve(_pvpTagsPrefab, RESERVE_COUNT, false);
        yield return null;
        ConsoleManager.SampleTime("Send ready message");
        // Records when the battle became ready, in real time since startup.
        Common.ProxySceneLoader.Instance.SceneLoadedTime = Time.realtimeSinceStartup;
        CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", ReadyData.MsgType, ReadyData.Create());
        CommandsStreams.Main.OnNext("Connector.updateClientState", ConnectState.Play);
    }

    private void AddEmojiView(Unit unit)
    {
        var emojiView = _emojiViewPool.Take();
        // Taken views are activated before Init is called.
        emojiView.gameObject.SetActive(true);
        emojiView.Init(unit);
    }

    private void PreparePlayerUnit(Unit unit)
    {
        _playerUnit = unit;
        unit.IsPlayer = true;
        // _grenadeAiming must be assigned in the inspector, since it is used here without a check.
        _grenadeAiming.Init(_playerUnit);
    }

    private void OnRespawn(RespawnData data)
    {
        // Respawn and run-out both go through the same path: a fresh player tag and hit-point bar
        // for that unit.
        CreateHpBarAndInitPlayerNotification(data.PlayerId);
    }

    private void OnEventRunout(UnitRunOutData data)
    {
        CreateHpBarAndInitPlayerNotification(data.PlayerId);
    }

    private void CreateHpBarAndInitPlayerNotification(string unitId)
    {
        // Unknown unit ids are ignored.
        var unit = Unit.GetUnit(unitId);
        if (unit == null)
        {
            return;
        }
        CreatePlayerNotification(unit);
        CreateHpBar(unitId, unit);
    }

    private void CreatePlayerNotification(Unit owner)
    {
        var playerTags = SharedPool.Instance.Get(_pvpTagsPrefab);
        playerTags.transform.SetParent(GUIRoot.transform, false);
        playerTags.GetComponent<PlayerNotification>().Init(owner);
    }

    private void CreateHpBar(string unitId, Unit owner, bool ignoreImmortalFlag = false)
    {
        // Skips a missing unit, the local player's own unit, units with GroupId 0, and immortal
        // units unless ignoreImmortalFlag is set. For example, an immortal unit in group 2 gets a
        // bar through OnSetHpBarState but not through a respawn.
        if (owner == null)
        {
            return;
        }
        if (unitId == _playerUnit.Id)
        {
            return;
        }
        if (owner.GroupId == 0)
        {
            return;
        }
        if (owner.IsImmortal && !ignoreImmortalFlag)
        {
            return;
        }

        var hpBarObj = SharedPool.Instance.Get(HpBarPrefab);

        hpBarObj.transform.SetParent(GUIRoot.transform, false);
        var healthBar = hpBarObj.GetComponent<HpBar>();

        // The pooled object is activated before Init, and the new bar replaces any earlier entry
        // for the same id.
        healthBar.gameObject.SetActive(true);
        healthBar.Init(owner);
        _unitBars[unitId] = healthBar;
    }

    private void OnCloseGame()
    {
        // Destroys the whole GameObject of every active EnvironmentEditor found in loaded scenes.
        var environments = new List<EnvironmentEditor>(FindObjectsOfType<EnvironmentEditor>());
        environments.ForEach(environment => Destroy(environment.gameObject));
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private void OnOfferResurrect(OfferResurrectData data)
    {
        UIManager.OpenScreen(ScreenType.Resurrect, Utils.WrapToContext(data), false);
    }
}
