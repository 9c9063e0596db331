/*
 * Predicts hit results on the client before the server confirms them. OnEnabled subscribes to the
 * main and server command streams, and Dispose drops those subscriptions. When a bullet owned by
 * CurrentUnit finishes on its layer, its hit is turned into damage with headshot and random
 * critical multipliers. The predicted health is stored on the target as fake data keyed by the
 * bullet sync id and published marked as fake. A later HpDataSync from the owner replaces that
 * prediction with the server health, undoes the fake damage and publishes it again. Grenade hits
 * from player units follow the same path with a separate store.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using GamePlay.Aiming;
using Network.AI;
using ResourceManagment;
using ServerData;
using Yarx;
using UnityEngine;

namespace Network.Client
{
    public class FightController : IUpdatable
    {
        /// <summary>
        /// Published by code outside this class. OnEnabled routes it to the same handler as the
        /// server "Bullet.Finish" event.
        /// </summary>
        public const string EVENT_FINISH_SNIPER_BULLET = "FightController.onFinishSniperBullet";

        // При попадании гранаты от клиента HpData может сразу же расчитаться не в 99% случаев
        // поэтому мы запускаем отдельный евент для таких случаев
        public const string EVENT_GRENADE_HIT_HP_DATA = "FightController.onGrenadeHitClient";
        
        /// <summary>
        /// Created in OnEnabled. Dispose disposes it and sets it to null.
        /// </summary>
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Must be set before any stream event arrives, because the handlers read its Id, layer,
        /// group and weapon.
        /// </summary>
        public Unit CurrentUnit;
        private Storage _storage;

        public void UpdateLogic()
        {
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnEnabled()
        {
            if (_storage == null)
            {
                _storage = Storage.GetStorage();
            }
            
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<HpDataSync>("Connector.hpDataSync", OnHpSync),
                CommandsStreams.Main.Subscribe<Bullet>(EVENT_FINISH_SNIPER_BULLET, OnBulletFinish),
                CommandsStreams.Main.Subscribe<HpData>(EVENT_GRENADE_HIT_HP_DATA, OnGrenadeHit),
                CommandsStreams.Main.Subscribe<HpData>("Connector.hit", OnHpChanged),
                CommandsStreams.Server.Subscribe<Bullet>("Bullet.Finish", OnBulletFinish),
            };
        }

        private void OnHpChanged(HpData data)
        {
            var target = Unit.GetUnit(data.TargetId);
            if (target == null)
            {
                return;
            }

            // A killed target drops all pending sync data. Otherwise only the pending grenade
            // entries are cleared.
            if (data.Health <= 0f)
            {
                target.ClearSync();
            }
            else
            {
                target.GetSyncGrenadeHpData().Clear();
            }
        }

        // Поступает с клиента который снаряд отправил!
        private void OnHpSync(HpDataSync data)
        {
            // Only the unit that fired the projectile confirms its own predictions.
            if (CurrentUnit.Id == data.OwnerId)
            {
                var target = Unit.GetUnit(data.TargetId);
                if (target == null)
                {
                    return;
                }

                var syncHpData = data.IsGrenade ? target.GetSyncGrenadeHpData() : target.GetSyncHpData();
                
                if (syncHpData.ContainsKey(data.Counter))
                {
                    HpData syncData = null;
                    if (syncHpData.TryGetValue(data.Counter, out syncData))
                    {
                        // For a dead target the entry is removed without being published again.
                        if (!data.IsDead)
                        {
                            syncData.Health = data.Health;
                            syncData.IsFake = false;
                            // Negating RealDamage takes the prediction out of the target's pending
                            // fake damage.
                            target.UpdateFakeDamage(-syncData.RealDamage);
                            CommandsStreams.Main.OnNext("HpData.HpChange", syncData);
                        }
                        
                        syncHpData.Remove(data.Counter);
                    }
                }
            }
        }

        public void OnBulletFinish(Bullet bullet)
        {
            // Only a network client predicts hits.
            if (!Utils.IsNetClient())
            {
                return;
            }
            
            if (ShouldProcessBullet(bullet) && CurrentUnit.Id == bullet.OwnerId)
            {
                OnBulletFinish(BulletData.Create(bullet));
            }
        }

        public bool ShouldProcessBullet(Bullet bullet)
        {
            return bullet != null && bullet.gameObject.layer == CurrentUnit.gameObject.layer;
        }

        public void OnBulletFinish(BulletData bullet)
        {
            // Explosive bullets are predicted only when their bullet damage is enabled, and they
            // are then marked special. Plain bullets are always fully predicted.
            var needFakeBulletDamage = bullet.ExplosiveBullet != null && bullet.ExplosiveBullet.EnableBulletDamage;
            var needFullPrediction = bullet.ExplosiveBullet == null;
            
            // A bullet that hit nothing is ignored.
            if (!bullet.IsHitted)
            {
                return;
            }
            
            if (!needFullPrediction && !needFakeBulletDamage)
            {
                return;
            }
            
            if (needFakeBulletDamage)
            {
                bullet.IsSpecial = true;
            }
            
            var obj = bullet.HitCollider.gameObject;
            WeaponView.HitCacheItem hitCacheItem;
            WeaponView.GetHitCacheItem(obj, out hitCacheItem);
            var unit = hitCacheItem.unit;
            if (unit != null)
            {
                // Immortal or invulnerable units take no predicted damage.
                if (unit.IsImmortal || unit.IsInvulnerable)
                {
                    return;
                }
            }
            
            // Hits on destructible parts are not predicted here.
            if (hitCacheItem.destructablePart != null)
            {
                return;
            }
            
            DamagePlayer(unit, bullet);
        }

        private Unit DamagePlayer(Unit targetUnit, BulletData bullet)
        {
            // Only a collider tagged "critical" counts as a headshot.
            var bodyPart = bullet.HitCollider.gameObject.CompareTag("critical")
                ? BodyParts.critical
                : BodyParts.base_;
            var headShot = bodyPart == BodyParts.critical;

            // Self hits and hits with no unit produce no attack.
            if (targetUnit != null && targetUnit.Id != CurrentUnit.Id)
            {
                Attack(targetUnit, headShot, bodyPart, bullet);
                return targetUnit;
            }
            return null;
        }

        public void Attack(Unit targetUnit, bool headShot, BodyParts bodyPart, BulletData bullet)
        {
            var damage = CurrentUnit.CurrentWeapon.GetDamage(bullet.Distance, bullet.IsSpecial, bodyPart, targetUnit);
            Attack(damage, targetUnit, headShot, bullet, false, false, bullet.StunParameter);
        }

        public void Attack(Damage damage, Unit targetUnit, bool headShot, BulletData bullet, bool isMeleeAttack = false, bool isExecutionerDamage = false, int stun = 0)
        {
            // Allies in the same group, dead units and units with no health left are never
            // damaged.
            if (targetUnit == null || targetUnit.GroupId == CurrentUnit.GroupId || targetUnit.IsAlive == false)
            {
                return;
            }
            if (targetUnit.Health <= 0)
            {
                return;
            }

            // A weapon id of 0 is replaced with -1.
            bullet.WeaponId = bullet.WeaponId != 0 ? bullet.WeaponId : -1;

            // generate random critical:
            var isCritical = Random.value < CurrentUnit.CurrentWeapon.CritChance;
            // compute total multiplicator:
            var critMultiplier = CurrentUnit.CurrentWeapon.CritMultiplier;
            // The multipliers add up rather than multiply. For example, a hit multiplier of 2 and
            // a crit multiplier of 1.5 on a critical headshot give 1 + 1 + 0.5 = 2.5, so a
            // ShortDamage of 40 becomes 100.
            var hitMultiplier = CurrentUnit.CurrentWeapon.HitMultiplier;
            var damageMultiplier = 1f; // Сейчас этот параметр не гуляет нигде, но у нас есть скилл К дамагу, введем его когда возникнет такая необходимость
            damageMultiplier += headShot ? (hitMultiplier - 1f) : 0f;
            damageMultiplier += isCritical ? (critMultiplier - 1f) : 0f;
            
            var resultDamage = Mathf.RoundToInt(damage.ShortDamage * damageMultiplier);
            var oldHealth = targetUnit.Health;

            var data = new HpData(targetUnit.FullHealth, resultDamage, damage, oldHealth, CurrentUnit.Id, targetUnit.Id, bullet.WeaponId, Player.PlayerType.Enemy, false);
            // A zero vector counts as unset and falls back to the target's position. The same rule
            // applies to ForcePosition, which falls back to the shooter.
            data.Position = bullet.PhysicsPosition != Vector3.zero ? bullet.PhysicsPosition : targetUnit.TransformPosition;
            data.IsCritical = isCritical;
            data.Counter = bullet.Counter;
            data.ForcePosition = bullet.ForcePosition != Vector3.zero ? bullet.ForcePosition : CurrentUnit.TransformPosition;
            data.ProjectilesCount = bullet.ProjectilesCount;
            data.IsMeleeAttack = isMeleeAttack;
            data.IsExecutionerAbilityDamage = isExecutionerDamage;
            data.Stun = stun;

            HitImpl(targetUnit, data);
            
            // Stored under the bullet sync id so that the later sync can find the prediction.
            FakeDamageTarget(targetUnit, data, bullet.BulletSyncId);
            // Predictions that kill the target are not published as fake hits.
            if (!data.IsDead)
            {
                data.IsFake = true;
                CommandsStreams.Main.OnNext(data.EventName, data);   
            }
        }

        public bool HitImpl(Unit targetUnit, HpData data, bool setDeadFlag = false)
        {
            if (!targetUnit.IsAlive)
            {
                return false;
            }

            // учитываем фейковый урон, чтоб быстрей снаряга отрисовывалась
            var realDamage = Mathf.RoundToInt(data.Damage);
            // The damage is capped at the current health, and then pending fake damage is
            // subtracted as well. For example, with a health of 100, 150 damage and 20 fake
            // damage, 100 is applied and the new health comes to -20.
            var damageApplied = Mathf.Min(targetUnit.Health, realDamage);
            var newHealth = targetUnit.Health - damageApplied;
            newHealth -= targetUnit.GetFakeDamage();
            // инфо о кадр смерти чтобы отменить попадания - после этого кадра
            if (setDeadFlag)
            {
                // Only grenade hits pass setDeadFlag, so only they mark the target dead here.
                if (newHealth <= 0)
                {
                    data.IsDead = true;
                }
            }

            // The predicted health never drops below 1, so the client never shows a kill before
            // the server confirms it.
            if (newHealth < 1)
            {
                newHealth = 1;
            }

            // Stored as a fraction of full health. For example, 1 out of 500 gives 0.002.
            data.Health = (float)newHealth / targetUnit.FullHealth;
            // RealDamage is the capped amount that OnHpSync later subtracts from the fake damage.
            data.RealDamage = damageApplied;
            
            return true;
        }

        private void FakeDamageTarget(Unit targetUnit, HpData hpData, int bulletId)
        {
            targetUnit.AddFakeHpData(bulletId, hpData);
        }
        
        public void OnGrenadeHit(HpData data)
        {
            if (!Utils.IsNetClient())
            {
                return;
            }

            var unit = Unit.GetUnit(data.OwnerId);
            // Only grenades owned by player units are predicted.
            if (unit == null || !unit.IsPlayer)
            {
                return;
            }

            var target = Unit.GetUnit(data.TargetId);

            // setDeadFlag is true here, so a lethal grenade sets IsDead and is not published
            // below.
            HitImpl(target, data, true);
                
            // чтобы при получении hook'а от сервера поставить IsFake = false
            target.AddFakeGrenadeHpData(data.Counter, data);
                
            if (!data.IsDead)
            {
                data.IsFake = true;
                CommandsStreams.Main.OnNext(data.EventName, data);
            }
        }
    }
}
