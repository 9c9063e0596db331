/*
 * Spawns a return-damage effect from each tagged child of this unit when a hit message reports
 * return damage owned by that unit. Awake collects the origin transforms once. OnEnable subscribes
 * to "Connector.hit" and OnDisable disposes the subscription, so hits are handled only while the
 * component is enabled.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
    [RequireComponent(typeof(Unit))]
    public class ReturnDamageEffectSpawner : MonoBehaviour
    {
        public const string MELEE_RETURN_DAMAGE_EFFECT_TAG = "MeleeReturnDamageEffect";
        [SerializeField] private ReturnDamageEffect _effectPrefab;
        private CompositeDisposable _subscriptions;
        private Unit _unit;
        private List<Transform> _origins;

        private void Awake()
        {
            _unit = GetComponent<Unit>();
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
            // Ignores ordinary hits and return damage that belongs to other units.
            if (!data.IsReturnDamage || data.OwnerId != _unit.Id)
                return;

            Unit target = Unit.GetUnit(data.TargetId);
            // Nothing is spawned if the target id does not resolve or the unit has no tagged
            // origins.
            if (target == null || _origins == null || _origins.Count == 0)
                return;

            foreach (Transform origin in _origins)
            {
                // Each origin gets its own pooled instance, drawn from that origin to the target's
                // chest.
                Singleton<SharedPool>.Instance.Get<ReturnDamageEffect>(_effectPrefab.gameObject)
                          .Init(origin, target);
            }
        }
    }
}
