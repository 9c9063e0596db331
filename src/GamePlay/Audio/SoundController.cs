/*
 * Plays battle and weapon sounds loaded by name from Resources, and fades single sources in and
 * out. SoundController loads clips through GetAudioClipByName and caches them in _battleMap. It
 * plays each one on a pooled child AudioSource via PlayRestricted. Update then keeps the pitch of
 * those sources tied to Time.timeScale. SoundFader moves one source's volume along a curve after
 * StartFadeIn or StartFadeOut.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay.Audio;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public class SoundController : Singleton<SoundController>
{
    public bool DisableSound { get; set; }

    private class SoundTraits
    {
        public readonly int Priority;

        public SoundTraits(int priority)
        {
            Priority = priority;
        }

        private const int cDefPriority = 0;
        public static readonly SoundTraits cDefault = new SoundTraits(cDefPriority);
        public static readonly SoundTraits cButtonDefault = new SoundTraits(1);
    }

    public const string VOLUME_VAR_NAME = "sound_volume";
    private enum SoundType
    {
        Battle = 1,
    }

    public const string BATTLE_AND_WEAPON_SOUNDS_PATH = "sounds/battle_and_weapons/";
    Yarx.CompositeDisposable _subscriptions;
    float _volume;

    private ServerData.Storage _storage;

    /// <summary>
    /// Each played source is appended, even if already listed, so Update can repitch it; entries
    /// whose object was destroyed are dropped there.
    /// </summary>
    List<AudioSource> _activeSources = new List<AudioSource>();
    Dictionary<string, List<AudioClip>> _battleMap = new Dictionary<string, List<AudioClip>>();
    List<AudioSource> _sourceBuffer = new List<AudioSource>();
    private float _timeScale = 1;

    internal float Volume
    {
        get { return _volume; }
        set { _volume = Mathf.Clamp(value, 0, 1); }
    }

    void Start()
    {
        // Requests the storage object over the command stream; the callback keeps the storage and
        // ignores the server.
        CommandsStreams.Main.OnNext<Action<ServerData.Storage, ServerSide.AuthServer>>("AuthServerBehaviour.getStorageAndServer", (storage, server) =>
        {
            _storage = storage;
        });


        _subscriptions = new Yarx.CompositeDisposable();


        // Every content-load message refills the clip cache; the subscription is disposed in
        // OnDestroy before the singleton base cleanup runs.
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Network.AcceptData>("Connector.contentLoad", BattleContentLoaded));
        Volume = _volume;
    }

    protected override void OnDestroy()
    {
        Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        base.OnDestroy();
    }

    void BattleContentLoaded(Network.AcceptData msg)
    {
        UnloadBattleSounds();
        var soundNames = new HashSet<string>
        {
        };
        foreach (var soundName in soundNames)
        {
            GetAudioClipByName(BATTLE_AND_WEAPON_SOUNDS_PATH, soundName, SoundType.Battle);
        }
    }

    public void UnloadBattleSounds()
    {
        foreach (var clips in _battleMap.Values)
        {
            // Null lists are skipped; each clip is released with Resources.UnloadAsset before the
            // map is emptied.
            if (clips != null)
                foreach (var clip in clips)
                {
                    Resources.UnloadAsset(clip);
                }
        }
        _battleMap.Clear();
    }

    private float CalcPitch()
    {
        // Slowed time lowers pitch: a time scale of 1 gives 1.0, 0.5 gives 0.65 and 0 gives 0.3,
        // while exactly -1 gives 1.
        return _timeScale != -1 ? (0.3f + 0.7f * _timeScale) : 1;
    }

    private void PlayBattleSound(GameObject owner, Vector3 pos, string soundName, string path)
    {
        if (DisableSound) return;
        // With an owner, pos is a local point of that owner, so the overloads passing Vector3.zero
        // place the sound at the owner's position.
        if (owner) pos = owner.transform.localToWorldMatrix.MultiplyPoint(pos);

        var clip = GetAudioClipByName(path, soundName, SoundType.Battle);
        if (clip != null)
        {
            AudioSource nowSource = null;
            // Reuses the first pooled source that is not playing; if all are busy, a new child
            // object with an AudioSource is created and the pool grows.
            foreach (var source in _sourceBuffer)
            {
                if (source.isPlaying)
                    continue;
                nowSource = source;
                break;
            }
            if (nowSource == null)
            {
                nowSource = Assets.Scripts.Common.Utils.NewGameObj(transform, "audio").AddComponent<AudioSource>();
                _sourceBuffer.Add(nowSource);
            }
            nowSource.transform.position = pos;
            _activeSources.Add(nowSource);
            nowSource.volume = Volume;
            nowSource.pitch = CalcPitch();
            // A minimum distance of 65536 keeps the sound at full volume for listeners within that
            // range.
            nowSource.minDistance = 1 << 16;
            nowSource.clip = clip;
            nowSource.PlayRestricted();

        }
    }

    public void PlayWeaponSound(GameObject owner, string soundName)
    {
        PlayBattleSound(owner, Vector3.zero, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH);
    }
    public void PlayWeaponSound(Vector3 pos, string soundName)
    {
        PlayBattleSound(null, pos, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH);
    }

    public void PlayBattleSound(GameObject owner, string soundName)
    {
        PlayBattleSound(owner, Vector3.zero, soundName, BATTLE_AND_WEAPON_SOUNDS_PATH);
    }

    AudioClip GetAudioClipByName(string path, string soundName, SoundType soundType)
    {
        if (String.IsNullOrEmpty(soundName)) return null;
        switch (soundType)
        {
            case SoundType.Battle:
                if (_battleMap.ContainsKey(soundName))
                    return _battleMap[soundName].GetRandom();
                break;
        }

        // A name may list several clips separated by commas: "hit_a, hit_b" loads path+"hit_a" and
        // path+"hit_b" and caches both under the full string "hit_a, hit_b".
        var names = soundName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        var list = new List<AudioClip>();
        foreach (var name in names)
        {
            var key = path + name.Trim();
            var clip = (AudioClip)Resources.Load(key);
            if (clip != null)
                list.Add(clip);
        }
        // Nothing is cached when no clip loads, so the next call with the same name tries
        // Resources.Load again.
        if (list.Count == 0)
        {
            Debug.LogError("[FUCKUP II] " + path + soundName + "::" + soundType);
            return null;
        }

        switch (soundType)
        {
            case SoundType.Battle:
                _battleMap[soundName] = list;
                return list.GetRandom();
        }

        return list[0];
    }

    void Update()
    {
        if (_timeScale != Time.timeScale)
        {
            _timeScale = Time.timeScale;
            _activeSources.RemoveAll(item =>
            {
                // Unity's null check drops destroyed sources, and the remaining ones get the new
                // pitch.
                if (item == null) return true;
                item.pitch = CalcPitch();
                return false;
            });
        }
    }
}
namespace GamePlay.Audio
{
    using System;
    using Assets.Scripts.Common;
    using JetBrains.Annotations;
    using ServerSide.Time;
    using UnityEngine;


    /// <summary>
    /// Fades one AudioSource between silence and the volume it had at Start, following _fadeCurve
    /// over game time.
    /// </summary>
    public class SoundFader : MonoBehaviour
    {
        [SerializeField]
        private AudioSource _audioSource;

        [Tooltip("0..1")]
        [SerializeField]
        private AnimationCurve _fadeCurve = AnimationCurve.Linear(0, 0, 1, 1);


        private float _maxVolume;

        private bool _isActive;

        private float _startVolume;
        private float _finishVolume;
        /// <summary>
        /// Starts at float.MaxValue so Update does nothing until a fade begins.
        /// </summary>
        private float _timer = float.MaxValue;

        private void Start()
        {
            _maxVolume = _audioSource.volume;
        }

        [UsedImplicitly]
        public void StartFadeIn()
        {
            StartFade(0, _maxVolume);
        }

        [UsedImplicitly]
        public void StartFadeOut()
        {
            StartFade(_maxVolume, 0);
        }

        private void StartFade(float startVolume, float finishVolume)
        {
            _startVolume = startVolume;
            _finishVolume = finishVolume;

            // A call during a running fade restarts the curve from startVolume, not from the
            // current volume.
            _timer = 0;

            if (!_audioSource.isPlaying)
            {
                _audioSource.PlayRestricted();
            }
        }

        private void Update()
        {
            if (_timer > _fadeCurve.GetDuration())
            {
                return;
            }


            _timer += GameTime.DeltaTime;

            var curveValue = _fadeCurve.Evaluate(_timer);
            // Example: with the default linear curve and _maxVolume 0.8, a fade-out at timer 0.25
            // gives Lerp(0.8, 0, 0.25) = 0.6; a finished fade-out leaves the source playing at 0.
            _audioSource.volume = Mathf.Lerp(_startVolume, _finishVolume, curveValue);
        }
    }
}
