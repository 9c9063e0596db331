/*
 * A single MonoBehaviour subscribes in Awake to named events on CommandsStreams.Main and turns
 * each one into audio. It plays AudioSources configured in the inspector for UI actions, string
 * events, screen changes, offers, looping processes and ally screens. It also sets AudioMixer
 * parameters for music and sound volume, ducking, explosion volume and a stun low-pass cutoff.
 * _soundSettings is re-read in OnUpdateSettings and consulted by UnPause and the stun coroutine.
 * Music sources grow when a level's music prefab is instantiated on content load, and FadeAllIn,
 * Pause and OnFadeMusicOut then act on them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Audio;
using ServerData;
using Tools;
using UnityEngine;
using UnityEngine.Audio;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace BaseScene {
public class SoundManager : MonoBehaviour {
	/// <summary>
	/// Public event names that other code publishes on CommandsStreams.Main; Awake subscribes a
	/// handler to each of them.
	/// </summary>
	public const string EVENT_SOUND_ACTION = "SoundManager.EventSoundAction";
	public const string EVENT_SOUND = "SoundManager.EventSound";
	public const string EVENT_UPDATE_SETTINGS = "SoundManager.UpdateSettings";
	public const string EVENT_DISABLE_SOUND = "SoundManager.DisableSound";
	public const string EVENT_FADE_ALL_IN = "SoundManager.FadeAllIn";
	public const string EVENT_FADE_ALL_OUT = "SoundManager.FadeAllOut";
	public const string EVENT_FADE_ALL_OUT_REANIMATION = "SoundManager.FadeAllOutReanimation";
	public const string EVENT_FADE_MUSIC_OUT = "SoundManager.FadeMusicOut";
	public const string EVENT_SOUNDING_PROCESS = "SoundManager.EventSoundingProcess";
	/// <summary>
	/// The value carries a different prefix from its neighbours, so publishers must use this
	/// constant rather than building the string themselves.
	/// </summary>
	public const string EVENT_DECREASE_BARREL_VOLUME = "Destructable.DecreaseExplosionVolume";
	public const string EVENT_OFFER_SCREEN_SOUND = "SoundManager.EventOfferScreenSound";
	public const string EVENT_SOUND_PAUSE = "SoundManager.Pause";
	public const string EVENT_SOUND_UNPAUSE = "SoundManager.UnPause";
	public const string EVENT_ALLY_UPGRADE_SCREEN_ENTER_SOUND = "SoundManager.EventAllyUpgradeScreenEnterSound";
	public const string EVENT_ALLY_UPGRADE_CLICK_SOUND = "SoundManager.EventAllyUpgradeClickSound";
	public const string EVENT_ALLY_ADD_TO_TEAM_SOUND = "SoundManager.EventAllyAddToTeamSound";

	/// <summary>
	/// These names must match exposed parameters of _audioMixer, since every volume change goes
	/// through AudioMixer.SetFloat or GetFloat with them.
	/// </summary>
	private const string MUSIC_VOLUME_PARAMMETER = "MusicVolume";
	private const string SOUND_VOLUME_PARAMMETER = "SoundVolume";
	private const string EXPLOSION_VOLUME_PARAMMETER = "BarrelVolume";
	private const string CUTOFF_FREQ = "CutoffFreq";
	/// <summary>
	/// -80 dB is the bottom of Unity's mixer attenuation range, and the code uses it as "silent"
	/// for volumes and duck sends.
	/// </summary>
	private const float MINIMUM_VOLUME = -80f;

	/// <summary>
	/// Unity serializes enum fields as integers, so inserting or reordering members would remap
	/// saved ActionSoundSetting entries. The explicit values pin the numbering: UiCloseScreen is
	/// 11, so 12 is skipped. PlayerProfileTabSwitch works out to 36, so 37 is skipped.
	/// </summary>
	public enum ActionE {
		GlobeOpen,
		GlobeClose,
		ProfileWeaponSwap,
		GlobeTargetFixation,
		GlobeZoomIn,
		FightPrepareShowEnemies,
		FightPrepareHideEnemies,
		ProfileWeaponSelect,
		ProfileWeaponEquip,
		ProfileArmorEquip,
		ProfileArmorSelect,
		UiCloseScreen,
		FightRewardItem = 13,
		FightRewardSelect,
		FightFinishWin,
		FightFinishDefeat,
		FightPrepareShowWeaponsList,
		FightPrepareSelectWeapon,
		FightPrepareSwapWeapons,
		StorePurchase,
		StartProduction,
		HelicopterSelected,
		ShowDronesWindow,
		SceneSwitch,
		TechTabSwitch,
		ProductionTabSwitch,
		WeaponUpgradeTabSwitch,
		HelicopterSelect,
		DroneSelect,
		LeagueTabSwitch,
		OpenReactor,
		OpenTechnologies,
		ProductionItemSelect,
		SettingsTabSwitch,
		QualitySettingsSwitch,
		PlayerProfileTabSwitch,
		PsiCapsuleTabSwitch = 38,
		CompanionTabSwitch,
		CompanionItemSelect,
		MailSelect,
		SendDrone,
		UseHelicopter,
		TaskTabSwitch,
		MissionViewProgress,
		CriticalHealthPercent,
		StunBegin,
		StunEnd,
		ScareSuccess,
		ScareFail,
		MineAttacked,
		DangerEvent,
		BaseSlotUnitSelect,
		BaseSlotUnitSet,
		BaseSlotUnitUnset,
		BarrackUnitSelect,
		GeizerClickEvent,
		PlatzUnitRemove,
		PlatzUnitSwitch,
		PvPHeroStop,
		PvPHeroOut,
	}
	[SerializeField] private AudioMixer _audioMixer;
	private CompositeDisposable _subscriptions;
	/// <summary>
	/// OnEventSoundAction looks entries up with List.Find, so only the first entry for a given
	/// action is used.
	/// </summary>
	[SerializeField] private List<ActionSoundSetting> _actionSoundSettings;
	/// <summary>
	/// An entry whose ScreenTypes array is empty acts as the default interface sound in
	/// OnEventTopScreenChanged.
	/// </summary>
	[SerializeField] private List<InterfaceSetting> _interfaceSettings;
	[SerializeField] private List<SoundingProcessSetting> _processSettings;
	/// <summary>
	/// OnEventSound checks this list and _soundEventsAsync independently, so one event name can
	/// trigger an entry from each.
	/// </summary>
	[SerializeField] private List<SoundEvent> _soundEvents;
	[SerializeField] private List<SoundEventAsync> _soundEventsAsync;
	/// <summary>
	/// Every entry matching an offer id plays, not just the first.
	/// </summary>
	[SerializeField] private List<OfferScreenSound> _offerScreenSounds;
	[SerializeField, Tooltip("Sounds invoked by PlaySoundsByMechanimEvent component")]
	private UnitSoundEvents _unitSounds;

	/// <summary>
	/// Awake passes all three snapshots to SnapshotsSwitcher.Init, and the Fade methods move to
	/// them with ToSnapshot using the durations below.
	/// </summary>
	[SerializeField] private AudioMixerSnapshot _soundsOnSnapshot;
	[SerializeField] private AudioMixerSnapshot _soundsOffSnapshot;
	[SerializeField] private AudioMixerSnapshot _soundOffReanimation;
	[SerializeField] private float _fadeInDuration;
	[SerializeField] private float _fadeOutDuration;
	[SerializeField] private float _defaultBattleVolume = -6f;
	/// <summary>
	/// Keys are mixer parameter names. Awake overwrites each value with what the mixer reports, and
	/// OnUpdateSettings writes those captured levels back while sound is on, or -80 while it is
	/// off.
	/// </summary>
	private readonly Dictionary<string, float> _defaultDuckValues = new Dictionary<string, float> {
		{"DuckSend", 0f},
		{"DuckSend2", 0f},
		{"DuckSend3", 0f},
		{"DuckSend4", 0f}
	};

	/// <summary>
	/// Starts from the inspector list and is extended in OnLevelLoad with the AudioSources of each
	/// loaded music prefab.
	/// </summary>
	[SerializeField] private List<AudioSource> _musicSources;
	[SerializeField] private MuteOnScreens _ambientMute;

	/// <summary>
	/// The range keeps the step at or below zero, so adding it lowers the volume; with -2,
	/// BarrelVolume drops from 0 to -2 dB and is raised back later.
	/// </summary>
	[SerializeField, Range(-10, 0)] private float _barrelDecreaseVolumeStep = -2;

	private Tools.SoundSettingsStorage _soundSettings = new Tools.SoundSettingsStorage();
	[SerializeField] private StunSettings _stunSettings;

	[Space]
	[Header("Ally upgrade screen")]
	[SerializeField] private int _maxAllyUpgradeSoundCount;
	[SerializeField] private List<AllySound> _allySounds;
	/// <summary>
	/// A sound plays when Random.Range(0, 100) falls below this value, so 100 plays every time and
	/// 0 never does.
	/// </summary>
	[SerializeField] [Range(0, 100)] private int _allyUpgradeScreenEnterSoundPlayChance = 100;
	/// <summary>
	/// Index of the last clip played, which PlayRandomSound excludes from its next pick. Its
	/// starting value of 0 means the first pick from several clips skips index 0.
	/// </summary>
	private int _allyUpgradeScreenEnterSoundLastIndex;
	[Range(0, 100)] [SerializeField] private int _allyUpgradeClickSoundPlayChance = 100;
	private int _allyUpgradeClickSoundLastIndex;
	/// <summary>
	/// OnEventAllyAddToTeamSound stores its result in _allyUpgradeClickSoundLastIndex, so
	/// add-to-team and click sounds avoid repeating each other's last index.
	/// </summary>
	[Range(0, 100)] [SerializeField] private int _allyUpgradeAddToTeam = 100;
	private int _allySoundCounter;
	/// <summary>
	/// Compared with HpData.Health divided by 100, so health is treated as a fraction; 25 means
	/// 0.25.
	/// </summary>
	[SerializeField] [Range(0, 100)] private float _criticalHealthPercent = 25;
	/// <summary>
	/// Latch that lets the critical-health action fire once per drop below the threshold; it
	/// re-arms when health rises above it again.
	/// </summary>
	private bool _canPlayCriticalHealthSound = true;
	private Coroutine _stunCutoffRoutine;

	private void Awake() {
		// UnitSoundEvents subscribes its own play and stop events here and is disposed in
		// OnDestroy.
		_unitSounds.Initialize();
		_subscriptions = new CompositeDisposable();
		
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>(
			"UIManager.EventTopScreenChanged",
			OnEventTopScreenChanged
		));
		
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ActionE>(
			EVENT_SOUND_ACTION, 
			OnEventSoundAction
		));

		_subscriptions.Add(CommandsStreams.Main.Subscribe<string>(
			EVENT_SOUND,
			OnEventSound
		));
		
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Network.StartGameData>(
			"Connector.startGame", OnStartGame));
		
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Network.AcceptData>(
			"Connector.contentLoad", OnLevelLoad));

		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_UPDATE_SETTINGS, OnUpdateSettings));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_DISABLE_SOUND, OnDiableSound));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<float>(EVENT_DECREASE_BARREL_VOLUME, DecreaseBarrelsVolume));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_FADE_ALL_IN, FadeAllIn));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_FADE_ALL_OUT, FadeAllOut));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_FADE_ALL_OUT_REANIMATION, FadeAllOutReanimation));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_FADE_MUSIC_OUT, OnFadeMusicOut));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ScreenType>("UIManager.closingScreen", OnClosingScreen));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<SoundingProcessE, bool>(EVENT_SOUNDING_PROCESS, OnEventSoundingProcess)); // SoundingProcessE, bool - play
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Network.HpData>("Connector.hit", OnHpChanged));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<int>(EVENT_OFFER_SCREEN_SOUND, OnEventOfferScreenSound));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<int, Unit>("Unit.EventStunStateChange", OnStunStateChange));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<bool>(EVENT_SOUND_PAUSE, Pause));
		_subscriptions.Add(CommandsStreams.Main.Subscribe(EVENT_SOUND_UNPAUSE, UnPause));
		
		_subscriptions.Add(CommandsStreams.Main.Subscribe<int>(EVENT_ALLY_UPGRADE_SCREEN_ENTER_SOUND, OnEventAllyUpgradeScreenEnterSound));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<int>(EVENT_ALLY_UPGRADE_CLICK_SOUND, OnEventAllyUpgradeClickSound));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<int>(EVENT_ALLY_ADD_TO_TEAM_SOUND, OnEventAllyAddToTeamSound));

		// Fills the ally sound budget before any ally event can arrive.
		ResetSoundCounter();

		// Copying the keys first lets the loop assign values without modifying the collection it
		// is enumerating.
		foreach (var key in _defaultDuckValues.Keys.ToList()) {
			var value = 0f;
			_audioMixer.GetFloat(key, out value);
			_defaultDuckValues[key] = value;
		}
		// This must run after the duck levels are captured. Otherwise it would write -80 or 0 into
		// the duck sends, and the capture loop would then read those values back as defaults.
		OnUpdateSettings();

		SnapshotsSwitcher.Init(_audioMixer, new[] { _soundsOffSnapshot, _soundsOnSnapshot, _soundOffReanimation }, _soundsOffSnapshot);
	}

	/// <summary>
	/// Static shortcut so callers can request an action sound without a reference to this
	/// component.
	/// </summary>
	public static void Action(ActionE action) {
		CommandsStreams.Main.OnNext(EVENT_SOUND_ACTION, action);
	}
	
	/// <summary>
	/// Any running cutoff sweep is stopped first so two coroutines never write CutoffFreq at once.
	/// A nonzero stun starts a new sweep, and zero snaps the cutoff back to the curve's value at
	/// time 0. The published StunBegin or StunEnd comes back through OnEventSoundAction.
	/// </summary>
	private void OnStunStateChange(int stun, Unit unit) {
		if (_stunCutoffRoutine != null) {
			StopCoroutine(_stunCutoffRoutine);
			_stunCutoffRoutine = null;
		}
		if (stun != 0) {
			_stunCutoffRoutine = StartCoroutine(ChangeCutoffFreqByCurve(_stunSettings.FadeInCurve));
		} else {
			_audioMixer.SetFloat(CUTOFF_FREQ, _stunSettings.FadeInCurve.Evaluate(0));
		}
		CommandsStreams.Main.OnNext(EVENT_SOUND_ACTION, stun == 0 ? ActionE.StunEnd : ActionE.StunBegin);
	}

	/// <summary>
	/// Sets CutoffFreq to the curve value at the elapsed GameTime each frame until
	/// Utils.GetDuration(curve) has passed. With the default curve, 0.5 s gives 5500. The sweep
	/// stops early if sound is switched off, and then the cutoff is reset to the curve's start. A
	/// completed sweep leaves its last value until the stun ends.
	/// </summary>
	private IEnumerator ChangeCutoffFreqByCurve(AnimationCurve curve) {
		var duration = Utils.GetDuration(curve);
		var startTime = ServerSide.Time.GameTime.Time;
		var finishTime = startTime + duration;
		while (ServerSide.Time.GameTime.Time < finishTime && _soundSettings.GetSoundState()) {
			var value = ServerSide.Time.GameTime.Time - startTime;
			_audioMixer.SetFloat(CUTOFF_FREQ, curve.Evaluate(value));
			yield return null;
		}
		if (!_soundSettings.GetSoundState()) {
			_audioMixer.SetFloat(CUTOFF_FREQ, curve.Evaluate(0));
		}
	}

	private void OnEventOfferScreenSound(int offerId) {
		foreach (var offerScreenSound in _offerScreenSounds) {
			if (offerScreenSound.OfferId == offerId) {
				offerScreenSound.AudioSource.PlayRestricted();
			}
		}
	}
	
	/// <summary>
	/// Called from Awake and when an attention screen closes in OnClosingScreen.
	/// </summary>
	private void ResetSoundCounter() {
		_allySoundCounter = _maxAllyUpgradeSoundCount;
	}
	
	/// <summary>
	/// The three ally handlers do nothing once the budget is spent. Each uses the first AllySound
	/// with the matching CompanionId and keeps the index PlayRandomSound returns.
	/// </summary>
	private void OnEventAllyUpgradeScreenEnterSound(int id) {
		if (_allySoundCounter <= 0) {
			return;
		}
		var allySound = _allySounds.FirstOrDefault(a => a.CompanionId == id);
		if (allySound != null) {
			_allyUpgradeScreenEnterSoundLastIndex = PlayRandomSound(allySound.AudioSource, allySound._allyUpgradeScreenEnterSounds, _allyUpgradeScreenEnterSoundPlayChance, _allyUpgradeScreenEnterSoundLastIndex);
		}
	}
	
	private void OnEventAllyUpgradeClickSound(int id) {
		if (_allySoundCounter <= 0) {
			return;
		}
		var allySound = _allySounds.FirstOrDefault(a => a.CompanionId == id);
		if (allySound != null) {
			_allyUpgradeClickSoundLastIndex = PlayRandomSound(allySound.AudioSource, allySound._allyUpgradeClickSounds, _allyUpgradeClickSoundPlayChance, _allyUpgradeClickSoundLastIndex);
		}
	}
	
	private void OnEventAllyAddToTeamSound(int id) {
		if (_allySoundCounter <= 0) {
			return;
		}
		var allySound = _allySounds.FirstOrDefault(a => a.CompanionId == id);
		if (allySound != null) {
			_allyUpgradeClickSoundLastIndex = PlayRandomSound(allySound.AudioSource, allySound._allyAddToTeamSounds, _allyUpgradeAddToTeam, _allyUpgradeClickSoundLastIndex);
		}
	}
	
	/// <summary>
	/// Returns the index of the clip played, or lastIndex unchanged when there are no clips or the
	/// chance roll fails. The budget is decremented only when a clip actually plays. With several
	/// clips, lastIndex is excluded: with 3 clips and lastIndex 1, the pick is from {0, 2}.
	/// </summary>
	private int PlayRandomSound(AudioSource audioSource, List<AudioClip> sounds, int chance, int lastIndex) {
		var soundCount = sounds.Count;
		if (soundCount == 0) {
			return lastIndex;
		}
		var playChance = Random.Range(0, 100);
		if (playChance >= chance) {
			return lastIndex;
		}
		_allySoundCounter--;
		var soundToPlayIndex = 0;
		if (soundCount > 1) {
			soundToPlayIndex = Utils.GetRandom(Enumerable.Range(0, soundCount).Where(i => i != lastIndex).ToArray());
		}
		// The clip is set on the shared per-companion source before playing, so each play
		// reconfigures that one source.
		audioSource.clip = sounds[soundToPlayIndex];
		audioSource.PlayRestricted();
		return soundToPlayIndex;
	}
	
	/// <summary>
	/// Hits on units other than the player are ignored. With a threshold of 25, health 0.3 re-arms
	/// the latch and 0.2 fires the action once. A further drop to 0.1 stays silent until health
	/// rises above 0.25 again.
	/// </summary>
	private void OnHpChanged(Network.HpData data) {
		var unit = Unit.GetPlayerUnit();
		if (unit == null || data.TargetId != Unit.GetPlayerUnit().Id) {
			return;
		}
		if (data.Health > _criticalHealthPercent / 100) {
			_canPlayCriticalHealthSound = true;
			return;
		}
		if (data.Health <= _criticalHealthPercent / 100 && _canPlayCriticalHealthSound) {
			_canPlayCriticalHealthSound = false;
			CommandsStreams.Main.OnNext(EVENT_SOUND_ACTION, ActionE.CriticalHealthPercent);
		}
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so the restore is delayed by the game's time scale.
	/// </summary>
	private IEnumerator IncreaseBarrelsVolume(float delay) {
		yield return new WaitForSeconds(delay);
		
		float currentValue;
		_audioMixer.GetFloat(EXPLOSION_VOLUME_PARAMMETER, out currentValue);
		// Subtracting the non-positive step undoes exactly what DecreaseBarrelsVolume added.
		currentValue -= _barrelDecreaseVolumeStep;
		_audioMixer.SetFloat(EXPLOSION_VOLUME_PARAMMETER, currentValue);
	}

	/// <summary>
	/// Each call lowers the volume at once and schedules its own restore, so overlapping calls
	/// stack. Two calls with step -2 give -4 dB, and each call's 2 dB returns after its own delay.
	/// </summary>
	private void DecreaseBarrelsVolume(float duration) {
		float currentValue;
		_audioMixer.GetFloat(EXPLOSION_VOLUME_PARAMMETER, out currentValue);
		currentValue += _barrelDecreaseVolumeStep;
		_audioMixer.SetFloat(EXPLOSION_VOLUME_PARAMMETER, currentValue);

		StartCoroutine(IncreaseBarrelsVolume(duration));
	}

	private void OnStartGame(Network.StartGameData startData) {
		FadeAllIn();
	}

	/// <summary>
	/// Looks up the loaded scene by name in Storage and instantiates its music prefab under this
	/// object. It does nothing if the scene, path or prefab is missing. The new sources are not
	/// started here; a later FadeAllIn plays them.
	/// </summary>
	private void OnLevelLoad(Network.AcceptData acceptData) {
		var storage = Storage.GetStorage();
		var sceneData = storage.Scenes.FindValue(scene => scene.Name == acceptData.SceneName);

		if (sceneData == null || string.IsNullOrEmpty(sceneData.MusicPrefabPath)) {
			return;
		}

		var prefab = Resources.Load<GameObject>(sceneData.MusicPrefabPath);

		if (prefab == null) {
			return;
		}

		var soundManager = Instantiate(prefab, transform, false);

		_musicSources.AddRange(soundManager.GetComponents<AudioSource>());
		_musicSources.AddRange(soundManager.GetComponentsInChildren<AudioSource>());
	}

	/// <summary>
	/// Only the first setting for the process is used, and it is skipped without a source or clip.
	/// Loop is forced on before playing, so the sound runs until a matching call with play false
	/// stops it.
	/// </summary>
	private void OnEventSoundingProcess(SoundingProcessE process, bool play) {
		var setting = _processSettings.Find(processSetting => processSetting.SoundingProcess == process);

		if (setting == null || setting.AudioSource == null || setting.AudioSource.clip == null) {
			return;
		}

		if (play) {
			setting.AudioSource.loop = true;
			setting.AudioSource.PlayRestricted();
		} else {
			setting.AudioSource.Stop();
		}
	}

	[Serializable]
	public class ActionSoundSetting {
		public string Name;
		public ActionE Action;
		public AudioSource AudioSource;
	}

	[Serializable]
	public class InterfaceSetting {
		public string Name;
		public ScreenType[] ScreenTypes;
		public AudioSource AudioSource;
	}

	public enum SoundingProcessE {
		RewardCounting,
		CoopSearchingInvite,
		CoopSearchingScreen,
	}

	[Serializable]
	public class SoundingProcessSetting {
		public string Name;
		public SoundingProcessE SoundingProcess;
		public AudioSource AudioSource;
	}

	/// <summary>
	/// Closing a listed screen plays UiCloseScreen directly rather than through the event stream.
	/// Closing an attention screen refills the ally sound budget.
	/// </summary>
	private void OnClosingScreen(ScreenType type) {
		var soundOnCloseScreens = new List<ScreenType> {
			ScreenType.MissionPrepare, ScreenType.CoopStore, ScreenType.WeaponInfo, ScreenType.LeagueScreen,
			ScreenType.Laboratory, ScreenType.Reactor, ScreenType.Collider, ScreenType.DailyQuestsScreen,
			ScreenType.WeaponProduction, ScreenType.ArmorUpgrade, ScreenType.WeaponUpgrade, ScreenType.CompanionsProfile,
			ScreenType.Helicopters, ScreenType.Warehouse, ScreenType.DroneUpgrade, ScreenType.WeaponUpgradeSelect,
			ScreenType.PlayerProfile, ScreenType.Settings, ScreenType.ArmorOfferScreen,
			ScreenType.CompanionOfferScreen, ScreenType.SpecialOffers, ScreenType.WeaponOfferScreen,
			ScreenType.PsiCapsuleScreen, ScreenType.PsiCapsuleUnit, ScreenType.MailScreen, 
			ScreenType.AnotherPlayerProfile, ScreenType.KnowledgeDatabase, ScreenType.BaseDefenceBarrack,
			ScreenType.BaseDefenceMenu, ScreenType.PlatzSlotUnit,
		};
		
		if (soundOnCloseScreens.Contains(type)) {
			OnEventSoundAction(ActionE.UiCloseScreen);
		}

		var attentionScreens = new List<ScreenType> {
			ScreenType.CompanionsProfile, ScreenType.PlayerProfile, ScreenType.MissionPrepare, ScreenType.GlobeScreen
		};

		if (attentionScreens.Contains(type)) {
			ResetSoundCounter();
		}
	}

	private void OnEventSoundAction(ActionE actionType) {
		var actionSoundSetting = _actionSoundSettings.Find(item => item.Action == actionType);
		if (actionSoundSetting != null && actionSoundSetting.AudioSource != null) {
			actionSoundSetting.AudioSource.PlayRestricted();
		}
	}

	/// <summary>
	/// A SoundEvent plays its single source. A SoundEventAsync entry cycles through its own pool so
	/// rapid repeats can overlap.
	/// </summary>
	private void OnEventSound(string eventName) {
		var soundEvent = _soundEvents.Find(someSoundEvent => someSoundEvent.Event == eventName);
		if (soundEvent  != null) {
			soundEvent.AudioSource.PlayRestricted();
		}
		
		var soundEventAsync = _soundEventsAsync.Find(someSoundEvent => someSoundEvent.Event == eventName);
		if (soundEventAsync != null) {
			soundEventAsync.Play();
		}
	}

	/// <summary>
	/// Re-reads the stored settings, then sets each volume parameter to 0 dB or -80 dB. Duck sends
	/// follow the sound state, using the levels captured in Awake.
	/// </summary>
	private void OnUpdateSettings() {
		_soundSettings.Read();

		SwitchVolume(MUSIC_VOLUME_PARAMMETER, _soundSettings.GetMusicState());
		SwitchVolume(SOUND_VOLUME_PARAMMETER, _soundSettings.GetSoundState());

		foreach (var pair in _defaultDuckValues) {
			_audioMixer.SetFloat(pair.Key, _soundSettings.GetSoundState() ? pair.Value : MINIMUM_VOLUME);
		}
	}

	/// <summary>
	/// Only mixer parameters change and the stored settings are left alone, so a later
	/// OnUpdateSettings or UnPause can turn sound back on.
	/// </summary>
	private void OnDiableSound() {
		SwitchVolume(MUSIC_VOLUME_PARAMMETER, false);
		SwitchVolume(SOUND_VOLUME_PARAMMETER, false);
	}

	/// <summary>
	/// Each interface source is enabled only while the new top screen is in its ScreenTypes. A
	/// default entry has an empty array, so the loop disables it, and it is re-enabled only when no
	/// other entry matched.
	/// </summary>
	private void OnEventTopScreenChanged(ScreenType type) {
		if (type == ScreenType.ResultPvp) {
			FadeAllOutReanimation();
		}
		var anyActiveInterface = false;
		foreach (var setting in _interfaceSettings) {
			var play = setting.ScreenTypes.Contains(type);
			anyActiveInterface |= play;
			if (setting.AudioSource != null) {
				setting.AudioSource.enabled = play;
				if (play) {
					setting.AudioSource.PlayRestricted();
				}
			}
		}

		var defaultInterface = _interfaceSettings.Find(item => item.ScreenTypes.Length == 0);
		if (defaultInterface != null && defaultInterface.AudioSource != null) {
			defaultInterface.AudioSource.enabled = !anyActiveInterface;
		}

		// Ambient muting checks every opened screen, not just the top one. Ambient sources stop if
		// any open screen is listed and otherwise resume unless already playing.
		var openedScreens = UIManager.GetOpenedScreens();

		if (openedScreens.Exists(screenType => _ambientMute.Screens.Contains(screenType))) {
			foreach (var audioSource in _ambientMute.Sources) {
				if (audioSource != null) {
					audioSource.Stop();
				}
			}
		} else {
			foreach (var audioSource in _ambientMute.Sources) {
				if (audioSource != null && !audioSource.isPlaying) {
					audioSource.PlayRestricted();
				}
			}
		}
	}

	/// <summary>
	/// Music sources are started before the mixer moves to the on snapshot, so they fade in with
	/// it.
	/// </summary>
	private void FadeAllIn() {
		foreach (var musicSource in _musicSources) {
			if (musicSource != null) {
				musicSource.PlayRestricted();
			}
		}

		_soundsOnSnapshot.ToSnapshot(_fadeInDuration);
	}

	private void FadeAllOut() {
		_soundsOffSnapshot.ToSnapshot(_fadeOutDuration);
	}
	private void FadeAllOutReanimation() {
		_soundOffReanimation.ToSnapshot(_fadeOutDuration);
	}
	/// <summary>
	/// Only music sources that carry a SoundFader fade here; the broadcast then asks
	/// SoundFadersController to fade its own faders.
	/// </summary>
	private void OnFadeMusicOut() {
		foreach (var audioSource in _musicSources) {
			var fader = audioSource.GetComponent<SoundFader>();
			if (fader != null) {
				fader.StartFadeOut();
			}
		}
		CommandsStreams.Main.OnNext("SoundFadersController.FadeOutAll");
	}

	/// <summary>
	/// Sound effects are silenced through the mixer, while music is paused only on request; the
	/// music volume parameter is left as it is.
	/// </summary>
	private void Pause(bool shouldPauseMusic) {
		if (shouldPauseMusic) {
			foreach (var musicSource in _musicSources) {
				musicSource.Pause();
			}
		}
		SwitchVolume(SOUND_VOLUME_PARAMMETER, false);
	}

	/// <summary>
	/// Sound volume returns to what the stored settings allow, and every music source is unpaused
	/// even if Pause was called with false.
	/// </summary>
	private void UnPause() {
		SwitchVolume(SOUND_VOLUME_PARAMMETER, _soundSettings.GetSoundState());
		foreach (var musicSource in _musicSources) {
			musicSource.UnPause();
		}
	}

	/// <summary>
	/// Maps on to 0 dB and off to -80 dB on the named mixer parameter.
	/// </summary>
	private void SwitchVolume(string type, bool soundOn) {
		_audioMixer.SetFloat(type, soundOn ? 0f : MINIMUM_VOLUME);
	}

	private void OnDestroy() {
		Utils.DisposeAndSetNull(ref _subscriptions);
		_unitSounds.Dispose();
	}

	[Serializable]
	public class SoundEvent {
		public string Event;
		public AudioSource AudioSource;
	}
	
	[Serializable]
	public sealed class UnitSoundEvents : ISerializationCallbackReceiver, IDisposable {
		public const string EVENT_PLAY = "SoundManager.BattleSoundEvents.Play";
		public const string EVENT_STOP = "SoundManager.BattleSoundEvents.Stop";

		[SerializeField]
		private List<SoundEvent> _soundEvents;

		private IDisposable _subscriptions;

		private Dictionary<string, AudioSource> _audioSources;

		public void Initialize() {
			_subscriptions = new CompositeDisposable {
				CommandsStreams.Main.Subscribe<string>(
					EVENT_PLAY,
					PlaySoundEvent
				),
				CommandsStreams.Main.Subscribe<string>(
					EVENT_STOP,
					StopSoundEvent
				),
			};
		}

		private void PlaySoundEvent(string eventId) {
			// Unknown event ids are ignored.
			if (_audioSources.TryGetValue(eventId, out var source)) {
				source.PlayRestricted();
			}
		}

		private void StopSoundEvent(string eventId) {
			if (_audioSources.TryGetValue(eventId, out var source)) {
				source.StopRestricted();
			}
		}
		
		public void Dispose() {
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void OnBeforeSerialize() {}

		public void OnAfterDeserialize() {
			// Distinct drops entries that repeat an Event name, since ToDictionary would otherwise
			// throw on the duplicate key.
			_audioSources = _soundEvents.Distinct(new EventsComparer()).ToDictionary(e => e.Event, e => e.AudioSource);
		}

		private sealed class EventsComparer : IEqualityComparer<SoundEvent> {
			/// <summary>
			/// string.Equals compares ordinally, so event names are case-sensitive.
			/// </summary>
			public bool Equals(SoundEvent x, SoundEvent y) => x.Event.Equals(y.Event);
			public int GetHashCode(SoundEvent obj) => obj.Event.GetHashCode();
		}
	}

	[Serializable]
	class SoundEventAsync {
		[SerializeField] public string Event;
		[SerializeField] private int _sourcesCount = 2;
		[SerializeField] private AudioSource _sourceTemplate;
		[SerializeField] private AudioClip _audioClip;

		private GameObject parent;
		private AudioSource[] _sourceInstances;
		private int _currentSoundIndex = 0;
		private bool _instantiated = false; 
		
		private void InstantiateAudioSources()
		{
			_instantiated = true;
			
			parent = FindObjectOfType<SoundManager>().gameObject;

			_sourceInstances = new AudioSource[_sourcesCount];
			for (int i = 0; i < _sourceInstances.Length; i++) {
				AudioSource sourceInstance;
				_sourceTemplate.InstantiateTo(out sourceInstance, parent);
				sourceInstance.clip = _audioClip;
				_sourceInstances[i] = sourceInstance;
			}
		}

		public void Play() {
			if (!_instantiated)
			{
				InstantiateAudioSources();
			}
			var next = _sourceInstances[_currentSoundIndex];
			next.PlayRestricted();
			_currentSoundIndex = (_currentSoundIndex + 1) % _sourceInstances.Length;
		}
	}

	[Serializable]
	public class OfferScreenSound {
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Offers)]
		public int OfferId;
		public AudioSource AudioSource;
	}

	[Serializable]
	public class StunSettings {
		/// <summary>
		/// The default curve falls linearly from a 10000 cutoff at time 0 to 1000 at time 1,
		/// muffling sound over one second of stun.
		/// </summary>
		public AnimationCurve FadeInCurve = AnimationCurve.Linear(0f, 10000f, 1f, 1000f);
	}
	
	[Serializable]
	public class AllySound {
		[ShowStorageSelect(ShowStorageSelect.CollectionE.Companions)]
		public int CompanionId;
		public AudioSource AudioSource;
		public List<AudioClip> _allyUpgradeScreenEnterSounds;
		public List<AudioClip> _allyUpgradeClickSounds;
		public List<AudioClip> _allyAddToTeamSounds;
	}
}
}
