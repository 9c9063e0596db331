/*
 * Plays a unit's sound effects on clients in response to named messages on CommandsStreams.Main,
 * and each handler ignores messages about other units by comparing ids with this unit. Awake
 * subscribes and instantiates the audio source preset under the unit. Start, or OnUnitInit for a
 * group-0 unit in COOP or PVP, then hands the preset in use to OnChangePreset, which caches its
 * sources and assigns the fixed clips from the sound profile. Footstep, bullet-hit and death clips
 * are instead picked at random each time they play. The last hit on this unit is kept so the
 * medkit sound can be skipped at full health, and the death, headshot and self-kill sources are
 * detached from the unit before they play.
 */
using Assets.Scripts.Common;
using Network;
using Yarx;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay.Audio
{
    [RequireComponent(typeof(Unit))]
    public class UnitSoundSetting : MonoBehaviour, IUnitComponent
    {
        /// <summary>
        /// Prefab instantiated under the unit in Awake; when it is unassigned, Awake makes no
        /// subscriptions and Start does nothing.
        /// </summary>
        [SerializeField]
        private UnitAudioSourcePreset _audioSourcePreset;
        /// <summary>
        /// Replaces the default preset in OnUnitInit for a group-0 unit in COOP or PVP; when it is
        /// unassigned, OnUnitInit does nothing.
        /// </summary>
        [SerializeField]
        private UnitAudioSourcePreset _otherPlayerPreset;
        [SerializeField]
        private UnitSoundProfile _clipsProfile;

        /// <summary>
        /// Source references copied from the preset in use by OnChangePreset; any of them may be
        /// null, and every handler checks its source before playing.
        /// </summary>
        private AudioSource _deathSource;
        private AudioSource _headshotSource;
        private AudioSource _bulletHitSource;
        private AudioSource _throwGrenadeSource;
        private AudioSource _throwMissileSource;
        private AudioSource _weaponChangeSource;
        private AudioSource _footstepSource;
        private AudioSource _pickupItemSource;
        private AudioSource _usedMedkitSource;
        private AudioSource _selfkillSource;
        private AudioSource _runningLoopSource;

        private ServerData.Storage _storage;
        private Unit _unit;
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Latest hit message whose target is this unit, read by OnUsedConsumable; it is null until
        /// the first such hit arrives.
        /// </summary>
        private HpData _lastHpData;
        /// <summary>
        /// Set by the intro and cut scene messages and read only by the footstep handler; nothing
        /// in this class clears them.
        /// </summary>
        private bool _isIntroStarted;
        private bool _isCutSceneStarted;
        /// <summary>
        /// Time.realtimeSinceStartup value before which no further bullet-hit sound starts.
        /// </summary>
        private float _bulletHitTimeout;
        /// <summary>
        /// Time.timeSinceLevelLoad of the last footstep that played, used for the 0.1 second
        /// throttle.
        /// </summary>
        private float _lastFootstepTime;
        /// <summary>
        /// Instance currently supplying the cached sources, made from either _audioSourcePreset or
        /// _otherPlayerPreset.
        /// </summary>
        private UnitAudioSourcePreset _preset;

        private void Awake()
        {
            _storage = ServerData.Storage.GetStorage();
            _unit = GetComponent<Unit>();
            // A server, an object without a Unit, or a unit without a preset gets no subscriptions
            // and no preset instance, so _preset stays null.
            if (_unit == null || NetworkServer.active || _audioSourcePreset == null)
            {
                return;
            }
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ConsumableType,string>("ConsumableButton.onUse", OnUsedConsumable));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Grenade>("Grenade.spawnObject", OnSpawnGrenade));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Unit>("Unit.EventChangeWeapon", OnEventChangeWeapon));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Unit>("Unit.EventFootstep", OnEventFootstep));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventStartIntro", OnStartIntro));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("TimelineCutScenePlayer.eventCutScenePlayStarted", OnStartCutScene));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Unit, bool>("Unit.EventRunningStateChange", OnEventRunningStateChange));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<CollectedObject, string>("CollectedObject.unspawnObject", OnEventPickupItem));

            // Instantiated as a child with worldPositionStays false, so its sources keep the
            // prefab's local offsets relative to the unit.
            _preset = Instantiate(_audioSourcePreset, transform, false);
            BattleManager.FixAudioSources(_preset.gameObject);
        }

        private void Start()
        {
            // Start repeats Awake's guards because _preset exists only when Awake got past them.
            if(_unit == null || NetworkServer.active)
            {
                return;
            }

            if (_audioSourcePreset == null)
            {
                return;
            }

            // Runs after Awake, so the instance created there is wired up; if OnUnitInit has
            // already swapped presets, _preset holds the replacement and that is wired instead.
            OnChangePreset(_preset);
        }

        public void OnUnitInit(UnitData data)
        {
            if(_otherPlayerPreset == null)
            {
                return;
            }
            var isPvpOrCoopMode = data.GameMode == GameMode.COOP || data.GameMode == GameMode.PVP;
            // Group id 0 is taken as the enemy side, and only that case in COOP or PVP switches to
            // the other-player preset.
            var isEnemy = data.GroupId == 0;
            if (isEnemy && isPvpOrCoopMode)
            {
                if(_preset != null)
                {
                    Destroy(_preset);
                }
                _preset = Instantiate(_otherPlayerPreset, transform, false);
                BattleManager.FixAudioSources(_preset.gameObject);
                // Re-caches every source from the new instance so that later sounds play through
                // it.
                OnChangePreset(_preset);
            }
        }

        /// <summary>
        /// Takes every source reference from the given preset and sets a clip on the fixed-clip
        /// ones, skipping null sources. Death, footstep and bullet-hit sources get no clip here
        /// because their handlers pick one at random before each play.
        /// </summary>
        private void OnChangePreset(UnitAudioSourcePreset audioPreset)
        {
            _deathSource = audioPreset.Death;
            _headshotSource = audioPreset.Headshot;
            _bulletHitSource = audioPreset.BulletHit;
            _throwGrenadeSource = audioPreset.ThrowGrenade;
            _throwMissileSource = audioPreset.ThrowMissile;
            _weaponChangeSource = audioPreset.WeaponChange;
            _footstepSource = audioPreset.Footstep;
            _pickupItemSource = audioPreset.PickupItem;
            _usedMedkitSource = audioPreset.UsedMedKit;
            _selfkillSource = audioPreset.Selfkill;
            _runningLoopSource = audioPreset.RunningLoop;

            if(_headshotSource != null)
            {
                _headshotSource.clip = _clipsProfile.Headshot;
            }
            if(_throwGrenadeSource != null)
            {
                _throwGrenadeSource.clip = _clipsProfile.ThrowGrenade;
            }
            if(_throwMissileSource != null)
            {
                _throwMissileSource.clip = _clipsProfile.ThrowMissile;
            }
            if(_weaponChangeSource != null)
            {
                _weaponChangeSource.clip = _clipsProfile.WeaponChange;
            }
            if(_pickupItemSource != null)
            {
                _pickupItemSource.clip = _clipsProfile.PickupItem;
            }
            if(_usedMedkitSource != null)
            {
                _usedMedkitSource.clip = _clipsProfile.UsingMedkit;
            }
            if(_selfkillSource != null)
            {
                _selfkillSource.clip = _clipsProfile.Selfkill;
            }
            if(_runningLoopSource != null)
            {
                _runningLoopSource.clip = _clipsProfile.RunningLoop;
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnStartIntro()
        {
            _isIntroStarted = true;
        }

        private void OnStartCutScene()
        {
            _isCutSceneStarted = true;
        }

        /// <summary>
        /// Plays the medkit sound only for a first aid kit used by this unit, only after at least
        /// one hit has arrived, and only while that last hit left health below max.
        /// </summary>
        private void OnUsedConsumable(ConsumableType type, string unitId)
        {
            if (type != ConsumableType.FirstAidKit)
            {
                return;
            }

            if (unitId != _unit.Id)
            {
                return;
            }

            if (_lastHpData == null)
            {
                return;
            }

            // At full health nothing plays: MaxHealth 100 and Health 100 give a difference of 0,
            // which is below Mathf.Epsilon, so the method returns.
            if (Mathf.Abs(_lastHpData.MaxHealth - _lastHpData.Health) < Mathf.Epsilon)
            {
                return;
            }

            if (_usedMedkitSource != null && _usedMedkitSource.clip != null)
            {
                _usedMedkitSource.PlayRestricted();
            }
        }

        private void OnEventPickupItem(CollectedObject collectedObject, string unitId)
        {
            if (unitId != _unit.Id)
            {
                return;
            }

            if (_pickupItemSource != null && _pickupItemSource.clip != null)
            {
                _pickupItemSource.PlayRestricted();
            }
        }

        private void OnEventRunningStateChange(Unit unit, bool value)
        {
            if (unit.Id != _unit.Id)
            {
                return;
            }
            // Both starting and stopping the loop are skipped when there is no running-loop source
            // or the footstep clip list is empty.
            if (_runningLoopSource == null || _clipsProfile.Footsteps.Count == 0)
            {
                return;
            }

            // true sets the source to loop and starts it; false stops it.
            if (value)
            {
                _runningLoopSource.loop = true;
                _runningLoopSource.PlayRestricted();
            }
            else
            {
                _runningLoopSource.StopRestricted();
            }
        }

        private void OnEventFootstep(Unit unit)
        {
            if (unit.Id != _unit.Id)
            {
                return;
            }

            if(_unit.GroupId != unit.GroupId)
            {
                return;
            }

            if (_footstepSource == null || _clipsProfile.Footsteps.Count == 0)
            {
                return;
            }
            //Disable footstep during cutscene movie
            if (_isCutSceneStarted && !_isIntroStarted && unit.IsPlayer)
            {
                // Stopping here also cuts off a footstep that is already playing when the player
                // unit steps during a cut scene and no intro has started.
                _footstepSource.StopRestricted();
                return;
            }
            
            // Steps closer than 0.1 s apart are dropped: events at 1.00, 1.05 and 1.12 play at
            // 1.00 and 1.12, because 0.05 is not above 0.1 but 0.12 is.
            if (Time.timeSinceLevelLoad - _lastFootstepTime > 0.1f)
            {
                _lastFootstepTime = Time.timeSinceLevelLoad;
                // A random clip from the footstep list is set before each play.
                _footstepSource.clip = _clipsProfile.Footsteps.GetRandom();
                _footstepSource.PlayRestricted();
            }
        }

        private void OnEventChangeWeapon(Unit unit)
        {
            if (unit.Id != _unit.Id)
            {
                return;
            }

            if(_weaponChangeSource != null && _weaponChangeSource.clip != null)
            {
                _weaponChangeSource.PlayRestricted();
            }
        }

        /// <summary>
        /// The spawned object's PlayerId must match this unit. Its type picks the grenade or the
        /// missile sound, and any other type plays nothing.
        /// </summary>
        private void OnSpawnGrenade(Grenade data)
        {
            if(data.PlayerId != _unit.Id)
            {
                return;
            }

            if (data.Type == Grenade.TypeE.Grenade && _throwGrenadeSource != null && _throwGrenadeSource.clip != null)
            {
                _throwGrenadeSource.PlayRestricted();
            }
            if (data.Type == Grenade.TypeE.Missile && _throwMissileSource != null && _throwMissileSource.clip != null)
            {
                _throwMissileSource.PlayRestricted();
            }
        }

        private void OnHpChanged(HpData data)
        {
            if (data.TargetId != _unit.Id)
            {
                return;
            }

            // Stored before any other check so that the medkit check sees every hit on this unit,
            // fatal or not.
            _lastHpData = data;

            // ContainsKey is checked first so that an unknown WeaponId gives false instead of a
            // failed dictionary lookup.
            bool isValidWeapon = _storage.Items.ContainsKey(data.WeaponId) && _storage.Items[data.WeaponId].IsWeapon();

            // A non-fatal hit with damage, DamageInfo.Code 0 and a weapon item plays a bullet hit,
            // but only when the local player fired it or took it. A fatal hit goes to the death
            // branch, and a non-fatal hit that fails these checks plays nothing.
            if(data.Damage > 0 && data.DamageInfo.Code == 0 && data.Health > 0 && isValidWeapon)
            {
                var currentPlayer = Unit.GetPlayerUnit();
                var currentPlayerId = currentPlayer != null ? currentPlayer.Id : null;
                var isCurrentPlayer = currentPlayerId == data.OwnerId || currentPlayerId == data.TargetId;
                if (isCurrentPlayer && _bulletHitSource != null)
                {
                    // The next allowed time is randomised: with a range of 0.2 to 0.5 and a hit at
                    // 10.0, no new bullet-hit sound starts until some time between 10.2 and 10.5.
                    if(_bulletHitTimeout < Time.realtimeSinceStartup)
                    {
                        _bulletHitTimeout = Time.realtimeSinceStartup+UnityEngine.Random.Range(_clipsProfile.MinBulletHitTimeout, _clipsProfile.MaxBulletHitTimeout);
                        _bulletHitSource.clip = _clipsProfile.GetRandomBulletHitClip();
                        _bulletHitSource.PlayRestricted();
                    }
                }
            } 
            else if(data.Health <= 0) {
                // A unit that kills itself gets only the self-kill sound; the return skips the
                // death and headshot sounds.
                bool isSelfKill = data.TargetId == data.OwnerId;
                if(isSelfKill)
                {
                    if (_selfkillSource != null && _selfkillSource.clip != null)
                    {
                        // Once detached, the source no longer follows the unit's transform and is
                        // not destroyed along with the unit, so it plays at the position where the
                        // unit died.
                        UnparentAndSetPosition(_selfkillSource, this.transform.position);
                        _selfkillSource.PlayRestricted();
                    }
                    return;
                }

                if (_deathSource != null && _clipsProfile.Deaths.Count > 0)
                {
                    _deathSource.clip = _clipsProfile.GetRandomDeathClip();
                    UnparentAndSetPosition(_deathSource, this.transform.position);
                    _deathSource.PlayRestricted();
                }

                // The headshot sound plays in addition to the death sound when
                // HeadBlowEffect.IsHeadshot judges the fatal hit to be one.
                if(_headshotSource != null && HeadBlowEffect.IsHeadshot(data,_storage))
                {
                    UnparentAndSetPosition(_headshotSource, this.transform.position);
                    _headshotSource.PlayRestricted();
                }
            }
        }

        /// <summary>
        /// Detaches the source's object only when it carries exactly one AudioSource, so no other
        /// source is moved with it. With two or more, an error is logged and the object stays where
        /// it is.
        /// </summary>
        private void UnparentAndSetPosition(AudioSource audioSource, Vector3 position)
        {
            var result = audioSource.gameObject.GetComponents<AudioSource>();
            if (result.Length > 1)
            {
                Debug.LogError("Cant deattach audiosource, because death source gameObject contain two or more AudioSources", audioSource.gameObject);
            }
            if (result.Length == 1)
            {
                audioSource.gameObject.transform.parent = null;
                audioSource.gameObject.transform.position = position;
            }
        }
    }
}
