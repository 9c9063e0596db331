/*
 * Tracks areas the AI should avoid and scores how dangerous a point is. The meter subscribes to
 * server stream events for grenade aiming, flight, explosion and damage over time, for detonation
 * aiming, and for ray aiming and attack. Each start event adds or moves a pooled DangerZone keyed
 * by owner and zone type, and each end event removes it. Measure returns the highest weight among
 * the zones covering a point, or zero while a stasis grenade effect lasts. Other code reaches a
 * subscribed meter through the static Get, which sends a callback over the same stream.
 */
using System;
using UI.Screens.FightPrepare;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using Network.Client;
using Network.Client.PsiPower;
using ServerData;
using UI.Screens.Common;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace Network.AI
{
    public class DangerZoneMeter : IDisposable
    {
        private const string EVENT_GET = "DangerZoneMeter.Get";

        /// <summary>
        /// Zones are taken from this pool and returned to it. A removed DangerZone is reused later
        /// and keeps its old field values until Init and AddNewZone overwrite them.
        /// </summary>
        readonly ObjectPool<DangerZone> _dangerZonePool;
        readonly List<DangerZone> _dangerZones;

        CompositeDisposable _subscriptions;
        /// <summary>
        /// Time.time value until which Measure reports no danger anywhere.
        /// </summary>
        float _stasisEndTime;

        public List<DangerZone> DangerZones
        {
            get { return _dangerZones; }
        }

        public DangerZoneMeter()
        {
            _dangerZonePool = new ObjectPool<DangerZone>(12);
            _dangerZones = new List<DangerZone>(12);

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<Bot, Unit, float>("ThrowGrenadeAction.StartAiming", OnStartAimingGrenade),
                CommandsStreams.Server.Subscribe<Bot>("ThrowGrenadeAction.EndAiming", OnEndAimingGrenade),
                CommandsStreams.Server.Subscribe<Bot, Vector3, float>("DetonateActionDescription.Aiming", OnStartDetonateAiming),
                CommandsStreams.Server.Subscribe<Bot>("DetonateActionDescription.Detonated", OnDetonated),
                CommandsStreams.Server.Subscribe<Grenade,Vector3, float>("Grenade.Inited", OnGrenadeInited),
                CommandsStreams.Server.Subscribe<Grenade>("Grenade.Exploded", OnGrenadeExploded),
                CommandsStreams.Server.Subscribe<Grenade>("Grenade.DotStarted", OnDotStarted),
                CommandsStreams.Server.Subscribe<Grenade>("Grenade.Ended", OnGreandeDotEnded),
                CommandsStreams.Server.Subscribe<Bot, Ray, float>(
                    "RayShootActionDescription.StartAiming", OnRayStart),
                CommandsStreams.Server.Subscribe<Bot, Ray, float>(
                    "RayShootActionDescription.StartAttack", OnRayStartAttack),
                CommandsStreams.Server.Subscribe<Bot>("RayShootActionDescription.End", OnRayEnded),
                CommandsStreams.Server.Subscribe<Item, Player>(
                    "StasisGrenade.EventStasisGrenadeExplosion", OnStatisGrenadeExplosion),
                CommandsStreams.Server.Subscribe<Action<DangerZoneMeter>>(EVENT_GET, OnGetMeter)
            };
        }

        void OnStatisGrenadeExplosion(Item item, Player player)
        {
            var statisGrenadeProperties = item.TypeAsBattle().PropertiesAsStasis();
            // Durations stack. An explosion at time 10 with duration 5 on an idle meter gives 15.
            // Another at 12 gives max(17, 20) = 20, which extends the running effect instead of
            // restarting it.
            _stasisEndTime = Mathf.Max(Time.time + statisGrenadeProperties.Duration, 
                _stasisEndTime + statisGrenadeProperties.Duration);
        }

        private void OnGreandeDotEnded(Grenade grenade)
        {
            // Either grenade zone may still exist here, so both kinds are removed. Removing a zone
            // that is absent does nothing.
            RemoveZone(grenade, DangerZoneType.FlyingGrenade);
            RemoveZone(grenade, DangerZoneType.LongGrenade);
        }

        private void OnRayEnded(Bot bot)
        {
            RemoveZone(bot, DangerZoneType.PreparingToThrowRay);
            RemoveZone(bot, DangerZoneType.RayAttack);
        }

        private void OnRayStartAttack(Bot bot, Ray ray, float radius)
        {
            // The aiming zone is replaced by an attack zone with the new ray and radius, which
            // raises its weight from 0.5 to 1.
            RemoveZone(bot, DangerZoneType.PreparingToThrowRay);
            AddNewOrUpdateOldZone(bot, ray, radius, DangerZoneType.RayAttack);
        }

        private void OnRayStart(Bot bot, Ray ray, float radius)
        {
            AddNewOrUpdateOldZone(bot, ray, radius, DangerZoneType.PreparingToThrowRay);
        }

        private void OnDetonated(Bot bot)
        {
            RemoveZone(bot, DangerZoneType.PreparingToDetonate);
        }

        private void OnStartDetonateAiming(Bot bot, Vector3 target, float radius)
        {
            AddNewOrUpdateOldZone(bot, target, radius, DangerZoneType.PreparingToDetonate);
        }

        private void OnDotStarted(Grenade grenade)
        {
            // Grenades marked IsNotDangerous never create zones, here or in the init and explosion
            // handlers.
            if (!grenade.IsNotDangerous)
            {
                RemoveZone(grenade, DangerZoneType.FlyingGrenade);
                // The flying zone becomes a lasting zone centred on the grenade's target.
                AddNewOrUpdateOldZone(grenade, grenade.Target, grenade.Radius, DangerZoneType.LongGrenade);
            }
        }

        private void OnGetMeter(Action<DangerZoneMeter> getDangerZone)
        {
            getDangerZone.SafeInvoke(this);
        }

        public static DangerZoneMeter Get()
        {
            DangerZoneMeter meter = null;
            // This depends on the stream calling OnGetMeter during OnNext. If no meter is
            // subscribed, nothing sets the local and null is returned.
            CommandsStreams.Server.OnNext(EVENT_GET, (Action<DangerZoneMeter>)(value => meter = value));
            return meter;
        }

        private void OnGrenadeExploded(Grenade grenade)
        {
            if (!grenade.IsNotDangerous)
            {
                // With a positive DamageDuration the lasting zone is removed; otherwise the flying
                // zone is removed.
                RemoveZone(grenade, grenade.DamageDuration > 0 ? DangerZoneType.LongGrenade : DangerZoneType.FlyingGrenade);
            }
        }

        private void OnGrenadeInited(Grenade grenade, Vector3 position, float radius)
        {
            if (!grenade.IsNotDangerous)
            {
                AddNewOrUpdateOldZone(grenade, position, radius, DangerZoneType.FlyingGrenade);
            }
        }

        void OnEndAimingGrenade(Bot bot)
        {
            RemoveZone(bot, DangerZoneType.PreparingToThrowGrenade);
        }

        /// <summary>
        /// Owner is compared by reference. AddNewOrUpdateOldZone keeps at most one zone per owner
        /// and type, so stopping at the first match is enough. RemoveAt keeps the order of the
        /// remaining zones.
        /// </summary>
        void RemoveZone(object owner, DangerZoneType type)
        {
            for (int i = 0; i < DangerZones.Count; ++i)
            {
                var zone = DangerZones[i];
                if (zone.Owner == owner && zone.Type == type)
                {
                    _dangerZonePool.Release(zone);
                    DangerZones.RemoveAt(i);
                    break;
                }
            }
        }

        void OnStartAimingGrenade(Bot bot, Unit unit, float radius)
        {
            // Skipped when the bot's current unit holds a grenade marked IsNotDangerous. Otherwise
            // the zone is centred on the position of the unit passed in.
            if (bot.CurrentUnit != null && bot.CurrentUnit.Grenade != null && bot.CurrentUnit.Grenade.IsNotDangerous)
            {
                return;
            }
            
            AddNewOrUpdateOldZone(bot, unit.transform.position, radius, DangerZoneType.PreparingToThrowGrenade);
        }

        /// <summary>
        /// Updates the existing zone for this owner and type in place, or else takes one from the
        /// pool. Repeated start events therefore move a zone instead of stacking copies.
        /// </summary>
        void AddNewOrUpdateOldZone(object owner, Vector3 position, float radius, DangerZoneType type)
        {
            DangerZone zone = GetDamageZone(owner, type);
            if (zone != null)
            {
                zone.Init(position, radius);
            }
            else
            {
                var newZone = AddNewZone(owner, type);
                newZone.Init(position, radius);
            }
        }

        void AddNewOrUpdateOldZone(object owner, Ray ray, float radius, DangerZoneType type)
        {
            DangerZone zone = GetDamageZone(owner, type);
            if (zone != null)
            {
                zone.Init(ray, radius);
            } else {
                var newZone = AddNewZone(owner, type);
                newZone.Init(ray, radius);
            }
        }

        DangerZone AddNewZone(object owner, DangerZoneType type)
        {
            DangerZone zone = _dangerZonePool.Get();
            
            zone.Owner = owner;
            zone.Type = type;
            
            DangerZones.Add(zone);
            return zone;
        }

        DangerZone GetDamageZone(object owner, DangerZoneType type)
        {
            for (int i = 0; i < DangerZones.Count; ++i)
            {
                var zone = DangerZones[i];
                if (zone.Owner == owner && zone.Type == type)
                {
                    return zone;
                }
            }
            return null;
        }
        
        public float Measure(Vector3 position)
        {
            // During stasis every point scores zero, whatever zones exist.
            if (_stasisEndTime > Time.time)
            {
                return 0f;
            }
            
            // sumDamageWeight holds the largest weight among covering zones, not a sum. Once it
            // reaches 1 no zone can raise it, so the loop returns early. Example: a point inside a
            // flying grenade zone and a ray attack zone scores 1, inside only an aiming zone 0.5,
            // and inside none 0.
            float maxDamageWeight = 1f;
            float sumDamageWeight = 0f;

            foreach (var zone in DangerZones)
            {
                if (zone.IsUnderAttack(position))
                    sumDamageWeight = Mathf.Max(GetDangerWeight(zone.Type), sumDamageWeight);
                if (sumDamageWeight >= maxDamageWeight)
                    return maxDamageWeight;
            }

            return sumDamageWeight;
        }

        /// <summary>
        /// Preparation and flight zones weigh 0.5, and lasting grenade and ray attack zones weigh
        /// 1. Any other type throws ArgumentOutOfRangeException.
        /// </summary>
        private static float GetDangerWeight(DangerZoneType type)
        {
            switch (type)
            {
                case DangerZoneType.PreparingToThrowGrenade:
                case DangerZoneType.FlyingGrenade:
                case DangerZoneType.PreparingToThrowRay:
                case DangerZoneType.PreparingToDetonate:
                    return 0.5f;
                case DangerZoneType.LongGrenade:
                case DangerZoneType.RayAttack:
                    return 1f;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        public void Dispose()
        {
            // Only the subscription set is passed to the helper. The zone list and the pool are
            // not touched.
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }

    public partial class DangerZone
    {
        /// <summary>
        /// Ray is read by the two ray zone types and Position by all others, while Radius serves
        /// both kinds.
        /// </summary>
        public Ray Ray;
        public Vector3 Position;
        public float Radius;
        public object Owner;
        public DangerZoneType Type;

        public void Init(Ray ray, float radius)
        {
            Ray = ray;
            Radius = radius;
        }

        public void Init(Vector3 position, float radius)
        {
            Radius = radius;
            Position = position;
        }

        static bool IsInRadius(Vector3 position, Vector3 zonePosition, float zoneRadius)
        {
            return Vector3.Distance(position, zonePosition) < zoneRadius;
        }

        public bool IsUnderAttack(Vector3 position)
        {
            // Ray zones test the point against the ray, passing the squared radius to
            // PlayerSensor. Other zones use a sphere whose boundary counts as outside.
            if (Type == DangerZoneType.RayAttack ||
                Type == DangerZoneType.PreparingToThrowRay)
                return PlayerSensor.IsIntersectedWithRay(Ray.origin, position, Ray.direction, Radius * Radius);
            return IsInRadius(position, Position, Radius);
        }
    }
}
