/*
 * Plays voice lines for a unit through the base class's audio source, choosing them from three
 * inspector lists: lines requested by identifier through PlaySpeechWithId, lines tied to special
 * events raised from hit, pose and barrel-explosion messages, and lines requested on a period from
 * Update. Every request passes through PlaySpeechWithCooldown, which checks the total speech
 * counter against the global limit, then the per-line cooldown from the global sound settings,
 * then a percent chance roll. Play takes one slot in the total counter and one in this unit's held
 * count, and a coroutine gives the slot back after the clip's length. OnEnable, OnDisable and
 * OnDestroy release whatever slots are still held when coroutines have been stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Common;
using static GamePlay.BattleSettings;
using JetBrains.Annotations;
using Network;
using OneLine;
using ServerSide.Time;
using Yarx;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace GamePlay.Audio
{
    [RequireComponent(typeof(Unit))]
    public class UnitSpeechController : SpeechControllerBase, IUnitComponent
    {
        [SerializeField]
        [Space]
        private List<AnimationSpeech> _animationSpeechList;
        [Space]
        [SerializeField]
        private List<SpecialEventSpeech> _specialEventSpeechList;
        [Space]
        [SerializeField]
        private List<IntervalSpeech> _intervalSpeechList;

        /// <summary>
        /// Game time of the latest Play for each animation identifier, and on the next line for
        /// each special event, read by the cooldown check; each value is a time stamp, not an
        /// elapsed time.
        /// </summary>
        private readonly Dictionary<string, float> _animationSpeechLastPlayTime = new Dictionary<string, float>();
        private readonly Dictionary<SpecialEvent, float> _specialEventSpeechLastPlayTime = new Dictionary<SpecialEvent, float>();
        protected Unit _unit;
        private GlobalSoundSetting _soundSettings;
        /// <summary>
        /// Limits the critical-health line to one request per enable; OnEnable clears it.
        /// </summary>
        private bool _critLevelPlayed;
        /// <summary>
        /// Increases with each PlayWithCallback so that a finishing wait can tell whether a newer
        /// line has started since it began.
        /// </summary>
        private int _lastPlayNumber;
        /// <summary>
        /// Slots this unit has added to the total speech counter and not yet released.
        /// </summary>
        private int _heldSpeechSlots;
        
        /// <summary>
        /// Fetched from BattleSettings on first use and then cached.
        /// </summary>
        public GlobalSoundSetting SoundSettings => _soundSettings ?? (_soundSettings = BattleSettings.Get().GlobalSoundSettings);

        private void Update()
        {
            foreach (var intervalSpeech in _intervalSpeechList)
            {
                // Reaching NextPlayTime makes a request, and the next time is set from now whether
                // the line played or was rejected by the limit, the cooldown or the roll. For
                // Period 30, a request handled at 60.02 schedules the next one at 90.02.
                if (GameTime.Time >= intervalSpeech.NextPlayTime)
                {
                    PlaySpeechWithCooldown(intervalSpeech);
                    intervalSpeech.NextPlayTime = GameTime.Time + intervalSpeech.Period;
                }
            }
        }

        private void OnEnable()
        {
            // Only this unit's slots are released: lines stopped by a deactivation while this
            // was disabled, which no OnDisable released (a line still playing gives its slot up
            // early).
            ReleaseSpeechSlots(_heldSpeechSlots);
            _unit = GetComponent<Unit>();
            _critLevelPlayed = false;
            SubscribeOnEvents();
            foreach (var intervalSpeech in _intervalSpeechList)
            {
                // The first interval line is therefore requested one period after enabling, not at
                // once.
                intervalSpeech.NextPlayTime = GameTime.Time + intervalSpeech.Period;
            }
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            // Deactivating the object stops the play coroutines, so the slots they hold are
            // released here.
            if (!gameObject.activeInHierarchy)
            {
                StopPlayingCurrentSpeech();
                ReleaseSpeechSlots(_heldSpeechSlots);
            }
        }

        protected virtual void Awake()
        {
            _unit = GetComponent<Unit>();
        }

        public void OnUnitInit(UnitData data)
        {
            // Casts the numeric group id to Groups and passes whether this unit is the player to
            // the overload, which does nothing in this class.
            OnUnitInit(data.GameMode, (Groups) data.GroupId, _unit.IsPlayer);
        }

        public virtual void OnUnitInit(GameMode mode, Groups groups, bool isPlayer)
        {
        }

        protected override void SubscribeOnEvents()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Unit>("Unit.EventChangePose", OnChangePose));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("Destructable.EventBarrelExplosion", OnEventBarrelExplosion));
        }

        /// <summary>
        /// The counter is shared by all units, so TotalSpeechLimit caps voices playing at once
        /// across the battle.
        /// </summary>
        protected override bool IsSoundPlayRestricted()
        {
            return _audioSource == null || _totalSpeechCount >= SoundSettings.TotalSpeechLimit;
        }

        protected void OnDestroy()
        {
            StopPlayingCurrentSpeech();
            ReleaseSpeechSlots(_heldSpeechSlots);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        protected void OnEventBarrelExplosion()
        {
            PlaySpeech(SpecialEvent.Explosion);
        }

        protected void OnChangePose(Unit unit)
        {
            if (unit.Id != _unit.Id)
            {
                return;
            }

            // Only entering the Sit pose requests the in-cover line.
            if (unit.CurrentPose == Pose.Sit)
            {
                PlaySpeech(SpecialEvent.InCover);
            }
        }

        private void OnHpChanged(HpData data)
        {
            // As the attacker, this unit requests the kill line when its hit brings the target's
            // health to zero with positive damage and counter, unless this unit is invulnerable.
            if (data.OwnerId == _unit.Id)
            {
                if (!_unit.IsInvulnerable
                    && data.Damage > 0
                    && data.Counter > 0
                    && Mathf.Approximately(data.Health, 0f))
                {
                    PlaySpeech(SpecialEvent.KillEnemy);
                }
            }
            else if (data.TargetId == _unit.Id)
            {
                // As the target, the critical-health line is requested the first time since enable
                // that health is at or below the configured level.
                if (data.Health <= SoundSettings.CriticalHealthLevel && !_critLevelPlayed)
                {
                    _critLevelPlayed = true;
                    PlaySpeech(SpecialEvent.CriticalHealthLevel);
                }

                // Share of max health lost to this hit, clamped to 0..1. With Damage 30 and
                // MaxHealth 100 the share is 0.3; with LargeDamagePercent 0.25 and
                // SmallDamagePercent 0.1 only LargeDamage is requested. The critical line and one
                // damage line can both be requested for the same hit.
                var damagePercent = Mathf.Clamp01((float) data.Damage/data.MaxHealth);
                if (damagePercent >= SoundSettings.LargeDamagePercent)
                {
                    PlaySpeech(SpecialEvent.LargeDamage);
                }
                else if (damagePercent >= SoundSettings.SmallDamagePercent)
                {
                    PlaySpeech(SpecialEvent.SmallDamage);
                }
            }
        }

        private void PlaySpeech(SpecialEvent specialEvent)
        {
            // The first entry for the event is used, and an event with no entry plays nothing.
            var specialEventSpeech = _specialEventSpeechList.Find(speech => speech.Event == specialEvent);
            if (specialEventSpeech == null)
            {
                return;
            }

            PlaySpeechWithCooldown(specialEventSpeech);
        }

        [UsedImplicitly]
        public void PlaySpeechWithId(string identifier)
        {
            // A server ignores animation speech requests.
            if (NetworkServer.active)
            {
                return;
            }
                
            var animationSpeech = _animationSpeechList.Find(item => item.Identifier == identifier);
            // An unknown identifier or an entry with no clips is ignored.
            if (animationSpeech == null || animationSpeech.Clips.Length == 0)
            {
                return;
            }
                
            PlaySpeechWithCooldown(animationSpeech);
        }

        private void PlaySpeechWithCooldown(Speech speech)
        {
            // Checked first, so a request made while the limit is reached is dropped, not queued.
            if (_totalSpeechCount >= SoundSettings.TotalSpeechLimit)
            {
                return;
            }
            
            if (!CanPlayByCooldown(speech))
            {
                return;
            }
            
            // Chance is a percent: Chance 40 passes when the random value is at most 0.4, and
            // Chance 100 always passes because Random.Range(0f, 1f) does not exceed 1.
            if (Roll(speech.Chance / 100f))
            {
                Play(speech);
            }
        }

        private void Play(Speech speech)
        {
            if (speech is AnimationSpeech)
            {
                // The play time is stored when the line starts, so cooldowns are measured from the
                // start of a line.
                _animationSpeechLastPlayTime.SetValueAlways(((AnimationSpeech) speech).Identifier, GameTime.Time);
            }
            else if (speech is SpecialEventSpeech)
            {
                _specialEventSpeechLastPlayTime.SetValueAlways(((SpecialEventSpeech) speech).Event, GameTime.Time);
            }
                
            // A random clip from the speech's list is used each time it plays.
            _audioSource.clip = speech.Clips.GetRandom();
            _totalSpeechCount++;
            _heldSpeechSlots++;
            // The slot is released when the clip length has elapsed, or in OnDisable or OnDestroy
            // when deactivating or destroying the object stops the coroutine first.
            StartCoroutine(PlayWithCallback(_audioSource, () => ReleaseSpeechSlots(1)));
        }

        /// <summary>
        /// Only slots this unit still holds are released, so a slot released at a stop is not
        /// released again.
        /// </summary>
        private void ReleaseSpeechSlots(int count)
        {
            // Asking for 1 slot with none held gives Min(1, 0) = 0, so neither counter changes.
            count = Mathf.Min(count, _heldSpeechSlots);
            _heldSpeechSlots -= count;
            _totalSpeechCount -= count;
        }

        /// <summary>
        /// Waits for the clip's length, stops the source only if this is still the latest line,
        /// then releases the slot through the callback.
        /// </summary>
        private IEnumerator PlayWithCallback(AudioSource audioSource, Action callback)
        {
            var playNumber = ++_lastPlayNumber;
            audioSource.PlayRestricted();
            // WaitForSeconds uses scaled time, so the wait stretches or shrinks with
            // Time.timeScale.
            yield return new WaitForSeconds(audioSource.clip.length);
            // Only the latest line's wait stops the source, so an earlier line's wait does not cut
            // off a later one.
            if (playNumber == _lastPlayNumber)
            {
                audioSource.Stop();
            }
            // Runs whether or not the source was stopped, so every wait that completes releases
            // one slot.
            callback();
        }
        
        /// <summary>
        /// Interval speeches, and animation or event speeches with no configured cooldown entry,
        /// always pass. Otherwise a line last played at time 20 with cooldown 5 passes only once
        /// GameTime.Time is past 25.
        /// </summary>
        private bool CanPlayByCooldown(Speech speech)
        {
            if (speech is AnimationSpeech animationSpeech)
            {
                var cooldown = SoundSettings.AnimationSpeechCooldowns.Find(item => item.Identifier == animationSpeech.Identifier);
                if (cooldown == null)
                {
                    return true;
                }

                return GameTime.Time - TimeSinceLastPlay(animationSpeech) > cooldown.Cooldown;
            }

            if (speech is SpecialEventSpeech specialEventSpeech)
            {
                var cooldown = SoundSettings.SpecialEventSpeechCooldowns.Find(item => item.Event == specialEventSpeech.Event);
                if (cooldown == null)
                {
                    return true;
                }

                return GameTime.Time - TimeSinceLastPlay(specialEventSpeech) > cooldown.Cooldown;
            }

            return true;
        }

        private float TimeSinceLastPlay(SpecialEventSpeech specialEventSpeech)
        {
            return _specialEventSpeechLastPlayTime.GetValueAlways(specialEventSpeech.Event);
        }

        private float TimeSinceLastPlay(AnimationSpeech animationSpeech)
        {
            return _animationSpeechLastPlayTime.GetValueAlways(animationSpeech.Identifier);
        }

        private bool Roll(float chance)
        {
            return Random.Range(0f, 1f) <= chance;
        }

        [Serializable]
        public class SpecialEventSpeech : Speech
        {
            public SpecialEvent Event;
        }
        
        [Serializable]
        public class AnimationSpeech : Speech
        {
            public string Identifier;
        }
        
        [Serializable]
        public class IntervalSpeech : Speech
        {
            /// <summary>
            /// Seconds of GameTime between requests made from Update.
            /// </summary>
            public float Period;
            /// <summary>
            /// Runtime schedule, set in OnEnable and again after each due request in Update.
            /// </summary>
            public float NextPlayTime { get; set; }
        }
        
        [Serializable]
        public class Speech
        {
            public AudioClip[] Clips;
            [Range(0, 100)]
            [DefaultValue(100)]
            public int Chance;
        }

        public enum SpecialEvent
        {
            KillEnemy,
            InCover,
            SmallDamage,
            LargeDamage,
            CriticalHealthLevel,
            Explosion,
        }
    }
}
