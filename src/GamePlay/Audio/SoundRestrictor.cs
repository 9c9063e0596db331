/*
 * Caps how many AudioSources sharing a tag play at once and how soon one may start after another,
 * and lowers volume as they overlap. Restrictors find each other by broadcast: GetAllRestrictors
 * publishes EVENT_GET_RESTRICTOR, and each restrictor that subscribed in Awake adds itself to a
 * shared static list. RestrictedPlay checks the playing peers and the latest start time before it
 * plays. RestrictedStop hands new volumes to the peers still playing.
 */
namespace GamePlay.Audio
{
    using System;
    using System.Collections.Generic;
    using Assets.Scripts.Common;
    using UnityEngine;

    using Object = UnityEngine.Object;

    using Yarx;

    public class SoundRestrictor : MonoBehaviour
    {
        public const string EVENT_GET_RESTRICTOR = "SoundRestrictor.EventGetRestrictor";

        [SerializeField]
        private string _tag = string.Empty;

        [SerializeField]
        private int _maxNumberOfSounds;

        [SerializeField]
        [Range(0f, 1f)]
        private float _minVolume;

        [SerializeField]
        private float _minDelay;

        [SerializeField]
        private AudioSource _audioSource;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Wall-clock time of the last successful start; the default DateTime.MinValue never blocks
        /// a delay check.
        /// </summary>
        public DateTime LastStartTime { get; private set; }

        private float _originalVolume;


        public AudioSource AudioSource
        {
            get
            {
                // Falls back to the AudioSource on the same GameObject when none is assigned.
                if (_audioSource == null)
                {
                    _audioSource = gameObject.GetComponent<AudioSource>();
                }

                return _audioSource;
            }
        }

        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        /// <summary>
        /// Shared by all instances and refilled on each GetAllRestrictors call, so a caller must
        /// finish iterating before the next call.
        /// </summary>
        private static List<SoundRestrictor> _cache = new List<SoundRestrictor>();

        private bool _playOnAwake;

        private void Awake()
        {
            if (AudioSource == null)
            {
                return;
            }

            _originalVolume = AudioSource.volume;

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Action<SoundRestrictor>>(EVENT_GET_RESTRICTOR, OnEventGetRestrictor)
            };

            // Awake runs before the first OnEnable, so the flag is ready there; the source is
            // stopped so it only starts through RestrictedPlay.
            if (AudioSource.playOnAwake)
            {
                _playOnAwake = true;
                AudioSource.playOnAwake = false;
                AudioSource.Stop();
            }
        }

        private void OnEnable()
        {
            if (_playOnAwake)
            {
                RestrictedPlay();
            }
        }

        public void RestrictedPlay()
        {
            DateTime startTime;
            var sameCount = GetSameCountAndLastStartTime(out startTime);

            var globalElapseSeconds = DateTime.Now.Subtract(startTime).TotalSeconds;
            // The newest start among this restrictor and its peers gates the delay: with _minDelay
            // 0.5, a peer started 0.2 s ago blocks this play.
            if (_minDelay > 0 && globalElapseSeconds < _minDelay)
            {
                return;
            }

            // Only playing peers count, not this source: with a maximum of 3, two playing peers
            // allow a start, three block it, and a maximum of 0 always blocks.
            if (sameCount >= _maxNumberOfSounds || _maxNumberOfSounds == 0)
            {
                return;
            }


            SetVolumeByNumber(sameCount);


            LastStartTime = DateTime.Now;
            AudioSource.Play();
        }


        public void SetVolumeByNumber(int soundRestrictorsCount)
        {
            if (soundRestrictorsCount == 0)
            {
                AudioSource.volume = _originalVolume;
                return;
            }


            // Example: maximum 4 and one playing peer give (4-1-1)/4 = 0.5, and with _minVolume
            // 0.2 the rate is 0.6; Lerp clamps, so rates at or below 0 give _minVolume.
            var numberRate = (float)(_maxNumberOfSounds - 1 - soundRestrictorsCount) / _maxNumberOfSounds;

            var rate = Mathf.Lerp(_minVolume, 1f, numberRate);
            AudioSource.volume = _originalVolume * rate;
        }

        private int GetSameCountAndLastStartTime(out DateTime startTime)
        {
            startTime = LastStartTime;

            var sameCount = 0;

            var allRestrictors = GetAllRestrictors();
            foreach (var restrictor in allRestrictors)
            {
                if (IsSame(restrictor))
                {
                    if (restrictor.AudioSource.isPlaying)
                    {
                        sameCount++;
                    }

                    if (restrictor.LastStartTime > startTime)
                    {
                        startTime = restrictor.LastStartTime;
                    }
                }
            }

            return sameCount;
        }

        private bool IsSame(SoundRestrictor restrictor)
        {
            var isSameTag = restrictor.Tag == _tag;
            // A restrictor is never its own peer, and empty tags group together.
            return isSameTag && restrictor != this;
        }

        private void OnEventGetRestrictor(Action<SoundRestrictor> action)
        {
            action(this);
        }

        private static List<SoundRestrictor> GetAllRestrictors()
        {
            _cache.Clear();
            CommandsStreams.Main.OnNext<Action<SoundRestrictor>>(EVENT_GET_RESTRICTOR, AddRestrictor);
            return _cache;
        }

        private static void AddRestrictor(SoundRestrictor restrictor)
        {
            _cache.Add(restrictor);
        }


        public void RestrictedStop()
        {
            // Peers still playing are renumbered in answer order, so the first gets back its
            // original volume and later ones get the reduced levels.
            AudioSource.Stop();
            var index = 0;
            var allRestrictors = GetAllRestrictors();
            foreach (var restrictor in allRestrictors)
            {
                if (IsSame(restrictor))
                {
                    if (restrictor.AudioSource.isPlaying)
                    {
                        restrictor.SetVolumeByNumber(index++);
                    }
                }
            }
        }
    }
}
