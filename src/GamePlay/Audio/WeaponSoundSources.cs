/*
 * Plays weapon audio from four serialized sources. PlaySound routes a WeaponSounds key through two
 * tables built in Awake: one holds plain actions and one holds actions that take a continuous
 * flag. SetClips must run before firing. It assigns clips, clones the shoot source into a second
 * source, and creates a loop controller when the clips request looped fire. Without a loop
 * controller, shots alternate between the two shoot sources; with one, firing starts the loop, and
 * shoot-end or reload stops it. The sources can be reparented onto a unit and back again.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.Audio
{
	public class WeaponSoundSources : MonoBehaviour
	{
		[SerializeField] private AudioSource _shoot;
        [SerializeField] private AudioSource _shootEnd;
        [SerializeField] private AudioSource _reload;
        [SerializeField] private AudioSource _zoomIn;
        /// <summary>
        /// x and y bound the random pitch picked for every shot.
        /// </summary>
        [SerializeField] private Vector2 _randomPitchRange = Vector2.one;
        [SerializeField] private Vector2 _randomVolumeRange = Vector2.one;

		private AudioSource _secondFire;
		/// <summary>
		/// Flipped after each non-looped shot to choose which of the two shoot sources plays next.
		/// </summary>
		private bool _useSecondFire;

		private Dictionary<WeaponSounds, Action> _sounds;
		private Dictionary<WeaponSounds, Action<bool>> _continuousSounds;

		private WeaponSoundClips _soundClips;
		private ShotLoopController _shotLoopController;

		private void Awake()
		{
			_sounds = new Dictionary<WeaponSounds, Action>
			{
				{WeaponSounds.ReloadStart, PlayReload},
				{WeaponSounds.ReloadStop, StopReload},
				{WeaponSounds.ShootEnd, PlayShootEnd}
			};
			_continuousSounds = new Dictionary<WeaponSounds, Action<bool>>
			{
				{WeaponSounds.Shoot, PlayShoot}
			};

			if (null != _shoot)
				BattleManager.FixAudioSources(_shoot.gameObject);
			if (null != _shootEnd)
				BattleManager.FixAudioSources(_shootEnd.gameObject);
			if (null != _reload)
				BattleManager.FixAudioSources(_reload.gameObject);
			if (null != _zoomIn)
				BattleManager.FixAudioSources(_zoomIn.gameObject);
		}

		/// <summary>
		/// Moves each present source under the unit at zero local offset and identity world
		/// rotation; ResetSounds moves them back under this object.
		/// </summary>
		public void AttachSounds(Unit unit)
		{
			SetNewParent(_shoot, unit.transform);
			SetNewParent(_shootEnd, unit.transform);
			SetNewParent(_reload, unit.transform);
			SetNewParent(_zoomIn, unit.transform);
		}

		public void ResetSounds()
		{
			SetNewParent(_shoot, transform);
			SetNewParent(_shootEnd, transform);
			SetNewParent(_reload, transform);
			SetNewParent(_zoomIn, transform);
		}

		void Update()
		{
			// The loop controller is ticked every frame for as long as it exists.
			if (null != _shotLoopController)
				_shotLoopController.Update();
		}

		void OnDestroy()
		{
			if (null != _shotLoopController)
				Utils.DisposeAndSetNull(ref _shotLoopController);
		}

		public void SetSpatialBlend(float value)
		{
			SetSpatialBlend(_shoot, value);
			SetSpatialBlend(_shootEnd, value);
			SetSpatialBlend(_reload, value);
			SetSpatialBlend(_zoomIn, value);
		}

		void SetNewParent(AudioSource source, Transform parent)
		{
			if (null != source)
			{
				source.transform.parent = parent;
				source.transform.localPosition = Vector3.zero;
				source.transform.rotation = Quaternion.identity;
			}
		}

		void SetSpatialBlend(AudioSource source, float value)
		{
			if (null != source)
				source.spatialBlend = value;
		}

		public void SetClips(WeaponSoundClips clips)
		{
			// A null argument leaves the current clips and sources unchanged.
			if (null == clips) return;

			_soundClips = clips;

			if (_soundClips.LoopFire)
				_shotLoopController = new ShotLoopController(_shoot, _soundClips.BreakLoopTime);

			if (null != _shoot)
			{
				// Defaults to the first fire clip, or to no clip when the list is empty.
				_shoot.clip = clips.Fire.Length > 0 ? clips.Fire[0] : null;
				_secondFire = Instantiate(_shoot);
				// The clone takes its spatial blend from the shoot source one frame later, through
				// the coroutine.
				StartCoroutine(HACK_SetSpatialBlendInNextFrame(_secondFire, _shoot));
			}
			if (null != _shootEnd)
				_shootEnd.clip = clips.FireEnd;
			if (null != _reload)
				_reload.clip = clips.Reload;
			if (null != _zoomIn)
				_zoomIn.clip = clips.AimIn;
		}

		System.Collections.IEnumerator HACK_SetSpatialBlendInNextFrame(AudioSource destination, AudioSource source)
		{
			yield return null;

			destination.spatialBlend = source.spatialBlend;
		}

		/// <summary>
		/// Keys missing from both tables do nothing; zoom-in is played only through PlayZoomIn.
		/// </summary>
		public void PlaySound(WeaponSounds weaponSounds, bool continuous)
		{
			Action action;
			if (_sounds.TryGetValue(weaponSounds, out action))
				action();
			Action<bool> continuousAction;
			if (_continuousSounds.TryGetValue(weaponSounds, out continuousAction))
				continuousAction(continuous);
		}

		public void PlayShoot(bool continuous)
		{
			if (null == _shoot)
				return;

			if (null != _shootEnd)
				_shootEnd.StopRestricted();

			// Keeps the clone under the same parent as the shoot source after AttachSounds or
			// ResetSounds has moved it, and activates it whenever it is moved.
			if (_secondFire.transform.parent != _shoot.transform.parent)
			{
				_secondFire.transform.SetParent(_shoot.transform.parent, false);
				_secondFire.gameObject.SetActive(true);
			}

			// Without a loop: the first shot uses _shoot and sets the flag, the next uses
			// _secondFire and clears it, and so on.
			AudioSource source = (_useSecondFire && _shotLoopController == null)
				? _secondFire : _shoot;

			if (_soundClips.Fire.Length > 0)
				source.clip = _soundClips.Fire.GetRandom();
			source.pitch = UnityEngine.Random.Range(_randomPitchRange.x, _randomPitchRange.y);

			if (_shotLoopController != null)
			{
				_shotLoopController.Start();
			}
			else
			{
				// A continuous request without a loop controller only re-rolls the clip and pitch
				// and plays nothing.
				if (continuous)
					return;

				source.PlayRestricted();

				_useSecondFire = !_useSecondFire;
			}
		}

		public void PlayShootEnd()
		{
			// With a loop, the end sound plays only if the loop was running, so repeated shoot-end
			// calls stay silent.
			if (_shotLoopController != null)
			{
				if (_shotLoopController.IsPlaying)
				{
					_shotLoopController.Stop();

					if (null != _shootEnd)
						_shootEnd.PlayRestricted();
				}
			}
			else
			{
				if (null != _shootEnd)
					_shootEnd.PlayRestricted();
			}
		}

		public void PlayReload()
		{
			// Reloading cuts the shot loop before the reload sound starts.
			if (_shotLoopController != null)
				_shotLoopController.Stop();

			if (null != _reload)
				_reload.PlayRestricted();
		}

		public void StopReload()
		{
			if (null != _reload)
				_reload.StopRestricted();
		}

		public void PlayZoomIn()
		{
			if (null != _zoomIn)
				_zoomIn.PlayRestricted();
		}
	}
}
