/*
 * Runs a weapon model at runtime. Awake caches animator parameters, colliders and renderers and
 * hands the renderers to the overheat glow. Outside the base scene it also reserves pooled
 * bullets, and on clients it reserves muzzle effects and sound sources. Shooting emits a bullet
 * particle and heats the weapon, while muzzle flashes are taken from a pool per fire bone and kept
 * aligned by UpdateMuzzle. ActivateRagdoll spawns a pooled copy of OriginPrefab at this weapon's
 * pose and hides this one; the copy switches from animation to physics, is pushed away and
 * deactivates after _ragdollTime. Enabling and destruction are announced on CommandsStreams.Main.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Audio;
using GamePlay.Ragdoll;
using Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Weapon : MonoBehaviour
{
	public const string EVENT_WEAPON_ENABLED   = "Weapon.eventEnabled";
	public const string EVENT_WEAPON_DESTROYED = "Weapon.eventDestroyed";

    public Animator WeaponAnimator { get; set; }
    public bool UseAimingBoneDirection;
    public Transform[] FireBones;
    public Transform AimingBone;
    public ParticleSystem Glare;

    public GameObject Bullet;
    public GameObject SpecialBullet;
    public GameObject ShotEffect;
    public GameObject OriginPrefab;
    public float VerticalAimOffset;

    [SerializeField] private ParticleSystem _bulletEffect;
    [SerializeField] private float _ragdollForce;
    [SerializeField] private float _ragdollUpForce;
    [SerializeField] private float _ragdollTime;
    [SerializeField] private GameObject _muzzlePrefab;
    [SerializeField] private GameObject _allyMuzzlePrefab;
    [SerializeField] private bool _showMuzzleOnFiring;
    [SerializeField] private WeaponSoundClips _soundClips;
    [SerializeField] private WeaponSoundSources _soundSourcesPrefab;
    [SerializeField] private WeaponSoundSources _otherPlayerSources;
    [SerializeField] private WeaponOverheat _overheat;
    [SerializeField] private GameObject _aimingConePrefab;

    private GameObject[] _muzzle;

    /// <summary>
    /// Returns null while muzzles are shown on firing, because in that mode EnableMuzzle fetches
    /// its own instance per fire bone; this also skips the muzzle pool reservation in Awake.
    /// </summary>
    public GameObject MuzzlePrefab
    {
        get { return _showMuzzleOnFiring ? null : _muzzlePrefab; }
    }
    public WeaponSoundSources SoundSources { get; private set; }
    public GameObject AimingConePrefab
    {
        get { return _aimingConePrefab; }
    }

    public List<Renderer> Renderers { get; private set; }

    /// <summary>
    /// Filled once in Awake from the animator, so CheckParameter can look up names without querying
    /// the animator.
    /// </summary>
    private List<AnimatorControllerParameter> _animatroParameters = new List<AnimatorControllerParameter>();
    private List<Collider> _colliders = new List<Collider>();
    private RagdollController _ragdollController = new RagdollController();

    public void Awake()
    {
        WeaponAnimator = GetComponent<Animator>();
        if (WeaponAnimator != null)
        {
            var parameters = WeaponAnimator.parameters;
            var parameterCount = WeaponAnimator.parameterCount;
            for (var i = 0; i < parameterCount; ++i)
            {
                _animatroParameters.Add(parameters[i]);
            }
        }

        _colliders.AddRange(GetComponentsInChildren<Collider>());
        _colliders.AddRange(GetComponents<Collider>());

        Renderers = new List<Renderer>();
        Renderers.AddRange(GetComponentsInChildren<Renderer>());
        Renderers.AddRange(GetComponents<Renderer>());
        // This must run before the first Update, since the overheat uses its renderer list
        // unconditionally.
        _overheat.SetRenderers(Renderers);

        var isBaseScene = Server.IsBaseScene(SceneManager.GetActiveScene().name);
        if (!isBaseScene)
        {
	        // Pool sizes: 5 instances are reserved up front with a cap of 15, and special bullets
	        // use 5 and 8.
	        const int init  = 5;
	        const int limit = 15;

	        const int initSpecial  = 5;
	        const int limitSpecial = 8;
	        if (Bullet != null)
	        {
		        Singleton<SharedPool>.Instance.ReserveWithLimit(Bullet, init, limit, false);
	        }
	        if (SpecialBullet != null)
	        {
		        Singleton<SharedPool>.Instance.ReserveWithLimit(SpecialBullet, initSpecial, limitSpecial, false);
	        }
            // Muzzle effects and sounds are only needed for display, so they are skipped while a
            // network server is active.
            if (!NetworkServer.active)
            {
                if (MuzzlePrefab != null)
                {
	                Singleton<SharedPool>.Instance.ReserveWithLimit(MuzzlePrefab, init, limit, true);
                }
                InitSounds(_soundSourcesPrefab);
            }

            // There is one slot per fire bone, and index i of _muzzle pairs with FireBones[i]. The
            // array stays null in the base scene, which is why OnDisable checks for null.
            _muzzle = new GameObject[FireBones.Length];
        }
    }

    private void OnDestroy()
    {
	    CommandsStreams.Main.OnNext(EVENT_WEAPON_DESTROYED);
    }

    private void OnEnable()
    {
		CommandsStreams.Main.OnNext(EVENT_WEAPON_ENABLED, this);
    }

    private void OnDisable()
    {
        if (_muzzle == null)
            return;

        // Clearing each slot makes the next EnableMuzzle(true) take a fresh instance from the
        // pool.
        for (var i = 0; i < _muzzle.Length; i++)
        {
            var muzzle = _muzzle[i];
            if (muzzle == null)
                continue;

            muzzle.SetActive(false);
            _muzzle[i] = null;
        }
    }

    /// <summary>
    /// Needs _muzzle to have been allocated in Awake, which happens only outside the base scene.
    /// Turning muzzles on fills empty slots and restarts every particle system; turning them off
    /// only stops the particles and keeps the instances for reuse.
    /// </summary>
    public void EnableMuzzle(bool value, bool isPlayer)
    {
        if (!_showMuzzleOnFiring)
            return;

        if (value)
        {
            for (var i = 0; i < FireBones.Length; i++)
            {
                if (_muzzle[i] == null)
                {
                    _muzzle[i] = Singleton<SharedPool>.Instance.Get(GetMuzzlePrefab(isPlayer));
                }

                Utils.StartParticleSystem(_muzzle[i]);
            }
        }
        else
        {
            foreach (var muzzle in _muzzle)
            {
                if (muzzle == null)
                    continue;

                Utils.StopParticleSystem(muzzle);
            }
        }
    }

    private GameObject GetMuzzlePrefab(bool isPlayer)
    {
        // Without an ally prefab, every unit uses the player's muzzle.
        if (_allyMuzzlePrefab == null)
            return _muzzlePrefab;

        return isPlayer ? _muzzlePrefab : _allyMuzzlePrefab;
    }

    private void Update()
    {
        _overheat.Update();
    }

    /// <summary>
    /// Both overloads snap each live muzzle to its fire bone; this one aims it at a world point,
    /// and the other copies a given rotation.
    /// </summary>
    public void UpdateMuzzle(Vector3 position)
    {
        for (var i = 0; i < _muzzle.Length; i++)
        {
            var muzzle = _muzzle[i];
            if (muzzle != null)
            {
                muzzle.transform.position = FireBones[i].position;
                muzzle.transform.LookAt(position);
            }
        }
    }

    public void UpdateMuzzle(Quaternion rotation)
    {
        for (var i = 0; i < _muzzle.Length; i++)
        {
            var muzzle = _muzzle[i];
            if (muzzle != null)
            {
                muzzle.transform.position = FireBones[i].position;
                muzzle.transform.rotation = rotation;
            }
        }
    }

    public void Reset()
    {
        EnableRigidbodies(false);
    }

    /// <summary>
    /// Searches the cached list by name in order. The type is written only on a match and is left
    /// unchanged when false is returned.
    /// </summary>
    public bool CheckParameter(string name, ref AnimatorControllerParameterType type)
    {
        foreach (var parameter in _animatroParameters)
        {
            if (parameter.name == name)
            {
                type = parameter.type;
                return true;
            }
        }
        return false;
    }

    private void InitSounds(WeaponSoundSources sourcePrefab)
    {
        if (sourcePrefab == null)
            return;

        // Any previous source set is reset and destroyed first, so at most one lives under this
        // weapon.
        if (SoundSources != null)
        {
            ResetSounds();
            Destroy(SoundSources.gameObject);
        }
        // Passing false for worldPositionStays keeps the prefab's local offsets relative to the
        // weapon.
        SoundSources = Instantiate(sourcePrefab, transform, false);
        SoundSources.SetClips(_soundClips);
    }

    public void InitSourceForOtherPlayer()
    {
        InitSounds(_otherPlayerSources);
    }

    public void AttachSounds(Unit unit)
    {
        if (SoundSources != null)
        {
            SoundSources.AttachSounds(unit);
        }
    }

    public void ResetSounds()
    {
        if (SoundSources != null)
        {
            SoundSources.ResetSounds();
        }
    }

    public void Shoot()
    {
        if (_bulletEffect != null)
        {
            _bulletEffect.Emit(1);
        }

        _overheat.OnShoot();
    }

    public void ActivateRagdoll(Vector3 position)
    {
        // When both forces are effectively zero, the weapon has no drop and stays as it is.
        if (Mathf.Abs(_ragdollForce) < Mathf.Epsilon && Mathf.Abs(_ragdollUpForce) < Mathf.Epsilon)
            return;

        // The dropped copy is a separate pooled object, so this weapon is only hidden, never moved
        // or given physics.
        var dropItem = Singleton<SharedPool>.Instance.Get(OriginPrefab).GetComponent<Weapon>();
        if (dropItem != null)
        {
            dropItem.transform.SetPositionAndRotation(transform.position, transform.rotation);
            dropItem.DropDown(position);
            Utils.AllChildSetActiveRecursively(this, false);
        }
    }

    private void DropDown(Vector3 position)
    {
        StartCoroutine(DropDownCoroutine(position));
    }

    private IEnumerator DropDownCoroutine(Vector3 position)
    {
        // The copy may be a reused pool object, so it is first forced back to the non-physics
        // state, and physics is switched on one frame later.
        EnableRigidbodies(false);
        yield return null;
        EnableRigidbodies(true);

        foreach (var rigidbody in _ragdollController.Rigidbodies)
        {
            // A radius of 0 applies the full force whatever the distance from the hit position,
            // and _ragdollUpForce acts as the upward modifier.
            rigidbody.AddExplosionForce(_ragdollForce, position, 0, _ragdollUpForce);
        }

        yield return new WaitForSeconds(_ragdollTime);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches between animated and physical modes. True turns the animator off, makes the
    /// colliders enabled and solid, and enables the ragdoll. False turns the animator on, makes the
    /// colliders disabled triggers, and passes the object to the ragdoll's Disable.
    /// </summary>
    private void EnableRigidbodies(bool value)
    {
        if (WeaponAnimator != null)
        {
            WeaponAnimator.enabled = !value;
        }
        foreach (var col in _colliders)
        {
            col.isTrigger = !value;
            col.enabled = value;
        }
        
        if (value)
        {
            _ragdollController.Enable();
        }
        else
        {
            _ragdollController.Disable(gameObject);
        }
    }
}
