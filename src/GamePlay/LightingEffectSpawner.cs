/*
 * When its own unit deals executioner ability damage, spawns a pooled lightning effect from each
 * tagged origin child to the hit unit. It also restarts the armor particle systems from
 * ExecutionerAbilitySettings, if present, and stops and clears them after the longest of their
 * durations. The hit subscription exists only between OnEnable and OnDisable.
 */
namespace GamePlay
{
	using System.Collections;
	using System.Collections.Generic;
	using Assets.Scripts.Common;
	using Network;
	using UnityEngine;
	using Yarx;

	[RequireComponent(typeof(Unit))]
	public class LightingEffectSpawner : MonoBehaviour
	{
		public const string MELEE_RETURN_DAMAGE_EFFECT_TAG = "MeleeReturnDamageEffect";

		[SerializeField]
		private LightingEffect _effectPrefab;

		private CompositeDisposable _subscriptions;
		private Unit _unit;
		private List<Transform> _origins;
		private ParticleSystem[] _particleSystems;
		private Coroutine _coroutine;

		private void Awake()
		{
			_unit = GetComponent<Unit>();

			var abilitySettings = GetComponent<ExecutionerAbilitySettings>();
			if (abilitySettings != null)
			{
				_particleSystems = abilitySettings.ArmorEffects;
			}

			// Origins are collected once; an empty or null list makes hits spawn nothing.
			_origins = Utils.FindChildrenByTag(_unit.transform, MELEE_RETURN_DAMAGE_EFFECT_TAG, true);
		}

		private void OnEnable()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged)
			};
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnHpChanged(HpData data)
		{
			// Hits that are not this unit's executioner ability damage are ignored.
			if (!data.IsExecutionerAbilityDamage || data.OwnerId != _unit.Id)
			{
				return;
			}

			var targetUnit = Unit.GetUnit(data.TargetId);
			if (targetUnit == null || _origins == null || _origins.Count == 0)
			{
				return;
			}

			foreach (var origin in _origins)
			{
				// One effect per origin, all aimed at the same target.
				var lightingEffect = Singleton<SharedPool>.Instance.Get<LightingEffect>(_effectPrefab.gameObject);
				lightingEffect.Init(origin, targetUnit);
			}

			TryPlayParticleSystemsEffect();
		}

		private void TryPlayParticleSystemsEffect()
		{
			if (_particleSystems == null)
			{
				return;
			}

			// A new hit stops the running routine so the particles restart rather than overlap.
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}

			_coroutine = StartCoroutine(PlayParticleSystemsEffectRoutine());
		}

		private IEnumerator PlayParticleSystemsEffectRoutine()
		{
			var duration = 0f;

			foreach (var particleSystem in _particleSystems)
			{
				// The wait lasts as long as the longest main duration among the systems.
				duration = Mathf.Max(duration, particleSystem.main.duration);
				if (particleSystem.isPlaying)
				{
					particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
				}
				particleSystem.Play(true);
			}

			// Counts down with Time.deltaTime, while LightingEffect times itself with game time.
			while (duration > 0)
			{
				duration -= Time.deltaTime;
				yield return null;
			}

			foreach (var particleSystem in _particleSystems)
			{
				particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			}
		}
	}
}
