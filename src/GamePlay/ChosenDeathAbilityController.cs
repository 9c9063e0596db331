/*
 * Runs a timed ability that keeps a player's unit throwing grenades at enemies. The constructor
 * activates it at once: it switches the player to ChosenDeathState, makes the unit immortal, hides
 * its weapon, locks consumables and sends the start messages. UpdateLogic must then be called
 * every tick. It throws at enemies picked at random with a bias toward nearer ones, every Interval
 * seconds, until the finish time. After that Deactivate moves the player to DeadState and resolves
 * the promise returned by WhenEffectFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Network;
using Network.AI;
using Network.Client;
using RSG;
using ServerData;
using UnityEngine;
using Time = ServerSide.Time.GameTime;

namespace GamePlay
{
    public class ChosenDeathAbilityController : IDisposable, IUpdatable, IHasUpdate
    {
        private readonly ChosenAbilitySettings _settings;
        private readonly Storage _storage;
        private readonly Player _player;

        private readonly Promise _promise;
        private float _nextFireTime;
        private float _finishAbilityTime;
        private float _duration;

        public ChosenDeathAbilityController(Player player, ChosenAbilitySettings settings)
        {
            _storage = Storage.GetStorage();
            _settings = settings;
            _player = player;
            _promise = new Promise();
            Activate();
        }

        void Activate()
        {
            _player.ChangeState(_player.ChosenDeathState);
            _player.CurrentUnit.SetImmortalMode(true, false);
            _player.CurrentUnit.CurrentWeapon.SetActive(false);
            _player.CurrentUnit.IsSpecialEffectActive = true;

            // Both the fire and finish times are shifted by StartDelay. For example, at time 100
            // with Interval 2 and StartDelay 1, the first throw comes at 103.
            _nextFireTime = Time.Time + _settings.Interval + _settings.StartDelay;

            _duration = _player.GetTotalSkillValue("CHOSEN_DEATH");
            // Continuing the example, a skill value of 5 puts the finish time at 106.
            _finishAbilityTime = Time.Time + _duration + _settings.StartDelay;

            _player.StopConsumables();
            _player.Send((int)UdpCommandKind.LockConsumables, LockConsumablesData.Create(true));
            _player.Send((int)UdpCommandKind.ChosenAbility, ChosenAbilityData.Create(_duration, _settings.StartDelay));

            _player.CurrentUnit.SetAnimatorTrigger(_settings.AnimatorTriggerName);
        }


        public void UpdateLogic()
        {
            // The finish check comes first, so no grenade is thrown on the tick that ends the
            // ability.
            if (Time.Time > _finishAbilityTime)
            {
                Deactivate();
            }
            else if (Time.Time > _nextFireTime )
            {
                // The next throw is scheduled from the current time rather than from the previous
                // schedule, so late frames push later throws back.
                _nextFireTime = Time.Time + _settings.Interval;
                Fire();
            }
        }


        void Fire()
        {
            var targetPosition = GetRandomTarget();
            // The aim point is scattered within a square of ±RangeRadius on x and z, while its
            // height stays that of the chosen unit.
            targetPosition = targetPosition.ChangeX(targetPosition.x + UnityEngine.Random.Range(-_settings.RangeRadius, _settings.RangeRadius));
            targetPosition = targetPosition.ChangeZ(targetPosition.z + UnityEngine.Random.Range(-_settings.RangeRadius, _settings.RangeRadius));
            var grenadeData = GetGrenadeData(targetPosition);
            _player.CurrentUnit.ThrowGrenade(_settings.FireBone.position, targetPosition, grenadeData, true, _settings.GrenadeView);
        }

        /// <summary>
        /// Candidates are every unit reported through "Unit.getUnit" that belongs to another group,
        /// is alive and is not immortal. Each is weighted by 1/distance, and a roll over the total
        /// weight picks one. For example, distances of 2 and 4 give weights 0.5 and 0.25. A roll of
        /// 0.6 passes the first cumulative weight of 0.5 and selects the second unit at 0.75.
        /// </summary>
        Vector3 GetRandomTarget()
        {
            List<Unit> targets = new List<Unit>();
            CommandsStreams.Main.OnNext<Action<Unit>>("Unit.getUnit", unit =>
            {
                if (unit.GroupId != _player.CurrentUnit.GroupId && unit.IsAlive == true && unit.IsImmortal == false)
                {
                    targets.Add(unit);
                }
            });

            float totalWeight = 0;

            foreach (var unit in targets)
            {
                var distance = Vector3.Distance(_player.CurrentUnit.transform.position, unit.transform.position);
                totalWeight += 1.0f/distance;
            }

            var randomPoint = UnityEngine.Random.Range(0, totalWeight);
            float currentWeight = 0;
            foreach (var unit in targets)
            {
                var distance = Vector3.Distance(_player.CurrentUnit.transform.position, unit.transform.position);
                currentWeight += 1.0f / distance;
                if (randomPoint <= currentWeight )
                {
                    return unit.transform.position;
                }
            }

            // This fallback covers a roll that no cumulative weight reached. With no candidates at
            // all, the target is Vector3.zero.
            return targets.Count > 0 ? targets.First().transform.position : Vector3.zero;
        }

        public GrenadeData GetGrenadeData(Vector3 position)
        {
            // Damage, timer, height and radius come from the grenade item's properties in storage,
            // and its prefab becomes the effect path.
            var item = _storage.Items[_settings.GrenadeItemId];
            var itemProp = item.TypeAsBattle().PropertiesAsGrenade();
            return new GrenadeData(_settings.GrenadeItemId, position, itemProp.Damage, itemProp.DamageLong, 0, itemProp.EnemyTimer, itemProp.Height, itemProp.Radius, false)
            {
                EffectPath = item.Prefab
            };
        }

        void Deactivate()
        {
            _player.CurrentUnit.SetImmortalMode(false, false);
            _player.ChangeState(_player.DeadState);
            _promise.Resolve();
            _player.CurrentUnit.CurrentWeapon.SetActive(true);
            _player.CurrentUnit.IsSpecialEffectActive = false;
            _player.Send((int)UdpCommandKind.LockConsumables, LockConsumablesData.Create(false));
        }

        public Promise WhenEffectFinished()
        {
            return _promise;
        }

        public void Dispose()
        {
        }
    }
}
