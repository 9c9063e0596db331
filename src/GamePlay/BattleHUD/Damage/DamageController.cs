/*
 * Spawns floating damage numbers from pooled prefabs under a GUI root, choosing the player's or
 * the ally's prefab by who dealt the hit. Direct hits, damage over time split into timed ticks,
 * and explicit create-label requests all end in CreateDamageLabel. Labels appear only while the
 * console's damage-label switch is on, and a short timer limits extra critical labels to one per
 * window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ServerData;
using Network;
using Yarx;
using Yarx.Subjects;
using ServerSide.Time;
using Assets.Scripts.Common;

using GamePlay;
using UI;

namespace GamePlay.BattleHUD.Damage
{
	public class DamageController : MonoBehaviour
	{
		[SerializeField]
		private GameObject _playerDamageLabelPrefab = null;
        [SerializeField]
        private GameObject _allyDamageLabelPrefab = null;
		[SerializeField]
		private Transform _guiRootTransform = null;
		[SerializeField]
        private float _criticalDamageTime = 0.1f;

        private float _criticalDamageTimer = 0f;
		private CompositeDisposable _subscriptions = null;

		private GameMode _gameMode;

		private void Start()
		{
            var subject = CommandsStreams.Main;

            _subscriptions = new CompositeDisposable()
            {
                subject.Subscribe<StartGameData>(Connector.EVENT_START_GAME, OnStartGame),
                subject.Subscribe<HpData>(Connector.EVENT_HIT, OnHpChanged),
                subject.Subscribe<DotDamageData>(Connector.EVENT_GOT_DAMAGE, OnDotDamage),
                subject.Subscribe<int, DamageLabel.Type, Vector3, bool>(BattleManager.EVENT_CREATE_DAMAGE_LABEL, OnCreateDamageLabel)
            };
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

        private void Update()
        {
            if (_criticalDamageTimer > 0f)
            {
                // The timer may go slightly below zero; ShowDamage treats any value at or below
                // zero as expired.
                _criticalDamageTimer -= GameTime.DeltaTime;
            }
        }

		private void OnStartGame(StartGameData data)
		{
			_gameMode = data.GameMode;
		}

		private void OnHpChanged(HpData data)
		{
            if (ConsoleManager.ShowPlayerDamageLabels)
            {
                Unit playerUnit = Unit.GetPlayerUnit();
                Unit ownerUnit = Unit.GetUnit(data.OwnerId);
                Unit targetUnit = Unit.GetUnit(data.TargetId);

                bool isLocalPlayer = ownerUnit == playerUnit;
                // Hits dealt by the local player use the player prefab; any other owner uses the
                // ally prefab.
                GameObject prefab = isLocalPlayer ? _playerDamageLabelPrefab : _allyDamageLabelPrefab;

                // The label sits at the target's HP bar bone, or at the world origin when the
                // target is unknown.
                Vector3 position = targetUnit != null ? targetUnit.HpBarBone.position : Vector3.zero;
                ShowDamage(data, position, prefab);
            }
		}

		private void OnDotDamage(DotDamageData data)
		{
			if (ConsoleManager.ShowPlayerDamageLabels)
			{
				// The coroutine runs on this component and stops if it is disabled or destroyed.
				StartCoroutine(ScheduleDotDamage(data.TargetId, data.Damage));
			}
		}

		private IEnumerator ScheduleDotDamage(string targetId, int damage)
		{
			var settings = Storage.GetStorage().WeaponSettings;

			var dotDuration = settings.DotsDuration;
			var dotTicks = settings.DotsTicks;

			// With a duration of 3, 4 ticks and 12 damage, labels of 3 appear 0.75 s apart.
			float step = (float)dotDuration / dotTicks;
			damage = Mathf.RoundToInt((float)damage / dotTicks);

			// The first tick shows at once; the loop ends early once the target is gone or dead.
			while (dotTicks-- > 0)
			{
				var unit = Unit.GetUnit(targetId);
				if (unit != null && unit.IsAlive)
				{
					var position = unit.HpBarBone.position;
					CreateDamageLabel(damage, DamageLabel.Type.Default, position, false, DamageTypeCode.Physical, _playerDamageLabelPrefab);
					yield return new WaitForSeconds(step);
				}
				else
				{
					break;
				}
			}
		}

        private void ShowDamage(HpData data, Vector3 position, GameObject prefab)
        {
            DamageLabel.Type type = DamageLabel.GetType(data);
            CreateDamageLabel(data.OriginalDamage, type, position, false, data.DamageInfo.Code, prefab);

            bool isZeroDamage = data.OriginalDamage == 0;
            bool isCritical = data.DamageInfo.Part == BodyParts.critical || data.IsCritical;

            // The extra critical label is skipped for damage over time, zero damage, and while the
            // window is still open.
            if (isCritical && !data.IsDot && !isZeroDamage && _criticalDamageTimer <= 0f)
            {
                _criticalDamageTimer = _criticalDamageTime;
                CreateDamageLabel(data.OriginalDamage, type, position, true, data.DamageInfo.Code, prefab);
            }
        }

		private void OnCreateDamageLabel(int value, DamageLabel.Type type, Vector3 position, bool isCritical)
		{
			CreateDamageLabel(value, type, position, isCritical, DamageTypeCode.Physical, _playerDamageLabelPrefab);
		}

		private void CreateDamageLabel(int value, DamageLabel.Type type, Vector3 position, bool isCritical, DamageTypeCode code, GameObject prefab)
		{
			// Labels come from a shared pool; SetAsFirstSibling makes the newest label draw behind
			// older ones.
			var item = Singleton<SharedPool>.Instance.Get<DamageLabel>(prefab);
			item.transform.SetParent(_guiRootTransform, false);
			item.Init(value, type, position, false, isCritical, code);
			item.transform.SetAsFirstSibling();
		}
	}
}
