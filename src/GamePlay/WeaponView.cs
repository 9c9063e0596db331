/*
 * Presents one equipped weapon as a group of weapon objects attached to a unit, built from a
 * network weapon description and the item data in storage. Create copies the network values, and
 * the constructor derives scatter, recoil, sensitivity and type from the item. AddWeapon then
 * registers each weapon object's renderers, fire bones and aiming bone. Most calls (animator
 * parameters, sounds, muzzles, ragdoll, activation) go to every registered weapon, while bullet,
 * muzzle and aiming-cone lookups read only the first one. Shoot checks the cooldown timer and adds
 * the time between rapid shots to the dynamic delay and scatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using GamePlay.Aiming;
using GamePlay.Audio;
using Network;
using ServerData;
using ServerSide.Time;
using UnityEngine;

namespace GamePlay
{
	public class WeaponView : AbstractWeapon
	{
		public const string FIRE_TRIGGER = "Fire";
		public const string IS_FIRING_TRIGGER = "isFiring";
		public const string IS_RELOADING_TRIGGER = "isReloading";

		/// <summary>
		/// Fire bones from every added weapon, joined in the order the weapons were added;
		/// GetFireBone cycles through them.
		/// </summary>
		private readonly List<Transform> _weaponBones = new List<Transform>();
		/// <summary>
		/// Holds only the aiming bones that weapons actually have, so it can be shorter than
		/// _weapons.
		/// </summary>
		private readonly List<Transform> _aimingBones = new List<Transform>();
		private readonly List<Weapon> _weapons = new List<Weapon>();
		private readonly List<Renderer> _weaponRenderers = new List<Renderer>();
		public readonly HighlightController HighlightController = new HighlightController();

		public RimHighlightController RimHighlightController
		{
			get { return HighlightController; }
		}
		/// <summary>
		/// Built from the item's camera recoil data and bounded by the min and max camera recoil in
		/// the weapon settings; all zeros when there is no item.
		/// </summary>
		public readonly WeaponDynamicProperty CameraRecoil;
		public bool UseAimingBoneDirection;

		private AimingCone _aimingCone;
		private float _maxDistance;
		/// <summary>
		/// Set by Init; the laser is shown only when this is true.
		/// </summary>
		private bool _isPlayer;

		public WeaponView(float scatterAngle, float dynamicScatterTarget, Item item)
		{
			// With no item, both dynamic properties are zeroed and the movement accuracy modifier
			// defaults to 1; ScatterAngle is still taken from the argument in both branches.
			if (item != null)
			{
				_item = item;
				Item.ItemWeapon weapon = item.TypeAsWeapon();
				var scatterChangeInfo = weapon.ScatterChange.Data;
				DynamicScatter = new WeaponDynamicProperty(scatterAngle, dynamicScatterTarget, scatterChangeInfo);
				Storage storage = Storage.GetStorage();
				WeaponSettings settings = storage.WeaponSettings;
				var cameraInfo = weapon.CameraRecoil.Data;
				CameraRecoil = new WeaponDynamicProperty(cameraInfo.Percent, settings.MinWeaponCameraRecoil, settings.MaxWeaponCameraRecoil, cameraInfo);
				Sensitivity = item.GetAimSensitivity();
				VerticalScatter = item.GetVerticalScatter();
				Fov = item.GetFov();
				Type = weapon.Kind.Type;
				// Finds the weapon type settings entry whose Type matches the item's weapon kind.
				WeaponType = Utils.FindValue(storage.WeaponTypes, types => types.Type == Type);
				MovementAccuracyModifier = weapon.Kind.MovementAccuracyModifier;
			}
			else
			{
				DynamicScatter = new WeaponDynamicProperty(0, 0, 0, 0);
				CameraRecoil = new WeaponDynamicProperty(0, 0, 0, 0);
				MovementAccuracyModifier = 1;
			}

			ScatterAngle = scatterAngle;
		}

		public override int Id { get; set; }

		public WeaponTypes WeaponType { get; private set; }

		public string PrefabPath { get; set; }
		public float Fov { get; private set; }
		public float Sensitivity { get; private set; }
		public float MovementAccuracyModifier { get; private set; }
		public float VerticalScatter { get; private set; }
		public int FireBonesCount => _weaponBones.Count;
		public GameObject FireMuzzle { get; set; }
		public float ScatterAngle { get; set; }
		public bool NeedTarget { set { _needTarget = value; } }

		public static WeaponView Create(Network.Weapon weapon)
		{
			Storage storage = Storage.GetStorage();
			// A weapon id of zero or less means no item, which sends the constructor down its
			// neutral branch.
			Item item = weapon.Id > 0 ? storage.Items[weapon.Id] : null;
			float scatter = weapon.DynamicScatter.GetValue();
			float target = weapon.DynamicScatter.TargetValue;
			WeaponView result = new WeaponView(scatter, target, item)
			{
				PrefabPath = weapon.PrefabPath,
				Projectiles = weapon.Projectiles,
				DamageType = weapon.DamageType,
				VelocityModifier = weapon.VelocityModifier,
				EnemiesCount = weapon.EnemiesCount,
				DynamicDelay = weapon.DynamicDelay,
				Capacity = weapon.Capacity,
				NeedTarget = weapon.NeedTarget,
				Delay = weapon.Delay,
				ReloadTime = weapon.ReloadTime
			};
			// Reset runs after the object initializer, so the copied network values are already
			// set when it runs.
			result.Reset();
			return result;
		}

		public float GetMaxDistance()
		{
			// With no bullet the distance falls back to 64. Otherwise the bullet's MaxDistance is
			// cached on first read, and a cached value of zero or less is read again on each call.
			GameObject bullet = GetBullet();
			if (bullet == null)
            {
                return 64;
            }

            return _maxDistance > 0 
				? _maxDistance 
				: _maxDistance = bullet.GetComponent<Bullet>().MaxDistance;
		}

		public int GetProjectiles()
		{
			return Projectiles;
		}

		public override Vector3 GetDirection(Unit unit, int index, Ray ray, Vector3 origin)
		{
			// When an aiming controller exists but has no synced bones, the ray is replaced by one
			// from origin along the unit's forward. With no controller the ray is used as given.
			if (unit.AimingController != null && !unit.AimingController.HasSyncBones())
			{
				ray = new Ray(origin, unit.transform.forward);
			}
			return unit.GetDirection(index, ray, origin, ScatterAngle, VerticalScatter, MovementAccuracyModifier, Type, Projectiles);
		}

		public override GameObject GetBulletPrefab(Unit unit, Vector3 position, ref bool isSpecialShot)
		{
			// Expects at least one added weapon. Returns the bullet only when its sync is
			// disabled, and null otherwise; isSpecialShot is left unchanged.
			GameObject bullet = GetBullet();
			return bullet.GetComponent<Bullet>().IsDisabledSync() ? bullet : null;
		}

		public List<Renderer> GetWeaponsRenderers()
		{
			return _weaponRenderers;
		}

		public void SetAiming(Unit unit, bool state)
		{
			AimingCone cone = GetAimingCone(unit);
			if (cone != null)
				cone.SetAiming(state, 0, 0);
		}

		private AimingCone GetAimingCone(Unit unit)
		{
			// Non-player units and sniper rifles get no cone. Otherwise the cone is created once
			// from the first weapon's cone prefab and reused while its boolean conversion stays
			// true.
			if (!unit.IsPlayer || Type == WeaponKinds.sniper_rifle)
				return null;
			return _aimingCone
				? _aimingCone
				: _aimingCone = AimingCone.Create(unit, GetFirstWeapon().AimingConePrefab);
		}

		public GameObject GetMuzzlePrefab()
		{
			Weapon first = GetFirstWeapon();
			return first ? first.MuzzlePrefab : null;
		}

		public float GetVisualScatter()
		{
			return DynamicScatter.GetValue();
		}

		public void Destroy()
		{
			foreach (Weapon weapon in _weapons)
			{
				weapon.ResetSounds();
				weapon.gameObject.transform.SetParent(null);
				weapon.gameObject.SetActive(false);
			}
		}

		public List<ParticleSystem> GetGlare()
		{
			return _weapons.ConvertAll(weapon => weapon.Glare);
		}

		public GameObject GetBullet()
		{
			Weapon first = GetFirstWeapon();
			return first ? first.Bullet : null;
		}

		public GameObject GetSpecialBullet()
		{
			Weapon first = GetFirstWeapon();
			return first ? first.SpecialBullet : null;
		}

		public float GetVerticalAimOffset()
		{
			Weapon first = GetFirstWeapon();
			return first ? first.VerticalAimOffset : 0;
		}

		public void AddWeapon(Weapon weapon)
		{
			_weaponRenderers.AddRange(weapon.Renderers);
			HighlightController.AddRenderers(weapon.Renderers);
			// The flag is OR-ed in, so one weapon that uses aiming-bone direction turns it on for
			// the whole view.
			UseAimingBoneDirection |= weapon.UseAimingBoneDirection;
			_weapons.Add(weapon);
			_weaponBones.AddRange(weapon.FireBones);
			if (weapon.AimingBone != null)
			{
				_aimingBones.Add(weapon.AimingBone);
			}
		}

		public void SetActiveLaser(bool value)
		{
			// The laser is hidden through the animator's isHidden flag unless the value is true
			// and this is the player's weapon.
			bool laserIsActive = value && _isPlayer;
			SetAnimatorBool("isHidden", !laserIsActive);
		}

		public void SetActive(bool value)
		{
			foreach (Weapon weapon in _weapons)
			{
				if (weapon != null)
					Utils.AllChildSetActiveRecursively(weapon, value);
			}
			if(!value)
                HideMuzzle();
			bool laserIsActive = value && _isPlayer;
			SetAnimatorBool("isHidden", !laserIsActive);
			if (value)
			{
				// On reactivation, the scatter's accumulated shooting time starts again from zero.
				DynamicScatter.ShootDuration = 0;
			}
		}

		public void HideMuzzle()
		{
			if (FireMuzzle != null)
			{
				// The shared muzzle object is detached, deactivated and forgotten before each
				// weapon's own muzzle is disabled.
				FireMuzzle.transform.parent = null;
				FireMuzzle.SetActive(false);
				FireMuzzle = null;
			}

			foreach (Weapon weapon in _weapons)
            {
                weapon.EnableMuzzle(false, false);
            }
		}

		public void ActivateRagdoll(Vector3 position)
		{
			foreach (Weapon weapon in _weapons)
			{
				weapon.ActivateRagdoll(position);
			}
		}

		public Transform GetAimingBone()
		{
			return _aimingBones.FirstOrDefault();
		}

		public Transform GetFireBone(int index)
		{
			// The index wraps over all fire bones, e.g. with 2 bones index 3 returns bone 1; with
			// no bones it returns null.
			return _weaponBones.Count > 0
				? _weaponBones[index % _weaponBones.Count]
				: null;
		}

		public void Init(bool isPlayer, Unit unit, UnitData data)
		{
			_isPlayer = isPlayer;
			// Co-op and PvP both count here. A group id of 0 marks the other team, whose weapons
			// get their sound source set up for another player before sounds are attached.
			bool isPvP = data.GameMode == GameMode.COOP || data.GameMode == GameMode.PVP;
			bool otherTeam = data.GroupId == 0;
			foreach (Weapon weapon in _weapons)
			{
				if (isPvP && otherTeam)
				{
					weapon.InitSourceForOtherPlayer();
				}
				weapon.AttachSounds(unit);
			}
		}

		public void SetAnimatorBool(string name, bool value, bool isPlayer = false)
		{
			foreach (Weapon weapon in _weapons)
			{
				// Trigger is the default type; CheckParameter can change it and reports whether
				// the weapon's animator has the parameter.
				AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Trigger;
				if (weapon.CheckParameter(name, ref parameterType))
					SetWeaponAnimatorBool(weapon, name, parameterType, value);
				// Shoot and the muzzle toggle run for every weapon even when its animator lacks
				// the parameter.
				if (name == FIRE_TRIGGER && value)
					weapon.Shoot();
				if (name == IS_FIRING_TRIGGER)
					weapon.EnableMuzzle(value, isPlayer);
			}
		}

		private Weapon GetFirstWeapon()
		{
			return _weapons.Count > 0 ? _weapons[0] : null;
		}

		private void SetWeaponAnimatorBool(Weapon weapon, string name, AnimatorControllerParameterType type, bool value)
		{
			// Bool parameters are set directly; for triggers, true sets the trigger and false
			// resets it.
			if (type == AnimatorControllerParameterType.Bool)
				weapon.WeaponAnimator.SetBool(name, value);
			else if (value)
				weapon.WeaponAnimator.SetTrigger(name);
			else
				weapon.WeaponAnimator.ResetTrigger(name);
		}

		public void SetAnimatorInt(string name, int value)
		{
			foreach (Weapon weapon in _weapons)
			{
				AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Trigger;
				if (weapon.CheckParameter(name, ref parameterType))
					weapon.WeaponAnimator.SetInteger(name, value);
			}
		}

		public void SetAnimatorFloat(string name, float value)
		{
			foreach (Weapon weapon in _weapons)
			{
				AnimatorControllerParameterType parameterType = AnimatorControllerParameterType.Trigger;
				if (weapon.CheckParameter(name, ref parameterType))
					weapon.WeaponAnimator.SetFloat(name, value);
			}
		}

		public void PlaySound(WeaponSounds sound, bool isPlayer, bool continuous)
		{
			// Non-player units skip shoot and reload-stop sounds; PlayShootSound passes true so
			// the shot always plays.
			if (!isPlayer)
			{
				if (sound == WeaponSounds.Shoot || sound == WeaponSounds.ReloadStop)
				{
					return;
				}
			}
			foreach (Weapon weapon in _weapons)
			{
				if (weapon.SoundSources != null)
				{
					weapon.SoundSources.PlaySound(sound, continuous);
				}
			}
		}

		public void UpdateMuzzle(Quaternion rotation)
		{
			foreach (Weapon weapon in _weapons)
			{
				weapon.UpdateMuzzle(rotation);
			}
		}

		public void UpdateMuzzle(Vector3 targetPosition)
		{
			foreach (Weapon weapon in _weapons)
			{
				weapon.UpdateMuzzle(targetPosition);
			}
		}

		public void PlayShootSound(bool continuous)
		{
			PlaySound(WeaponSounds.Shoot, true, continuous);
		}

		public void PlayZoomInSound()
		{
			foreach (Weapon weapon in _weapons)
			{
				if (weapon.SoundSources != null)
				{
					weapon.SoundSources.PlayZoomIn();
				}
			}
		}

		public override bool Shoot(bool hasTarget)
		{
			// Fails without a target when one is required, while the cooldown timer has not
			// passed, or when disabled.
			if (!hasTarget && _needTarget)
            {
                return false;
            }
			if (_timer >= GameTime.Time || _disable)
			{
                return false;
			}
			// A shot within 0.1 s after the cooldown ends counts as sustained fire, and the time
			// since the last shot is added to both shooting durations. E.g. cooldown ended at
			// 10.00, now 10.05 and last shot at 9.90 adds 0.15.
			if ((GameTime.Time - _timer) < 0.1f)
			{
				float delta = GameTime.Time - _lastShotTime;
				DynamicDelay.ShootDuration += delta;
				DynamicScatter.ShootDuration += delta;
			}
			_lastShotTime = GameTime.Time;
			ResetTimer();
			return true;
		}
	}
}
