/*
 * Volume bullet for a psi ball that carries an explosion radius and damage. On the server
 * InitializePsiBall takes speed, damage, explosion radius and ball radius from the ball
 * properties; on clients OnSpawnOnClient rebuilds the bullet from PsiBallSpawnData, the type that
 * GetCustomDataType names and GetCustomData builds. Client-side sizing goes through
 * InitializePsiBallClient.
 */
using System;
using GamePlay.Aiming;
using Network;
using ServerData;
using UnityEngine;

namespace GamePlay
{
    public class PsiBallBullet : VolumeBullet
    {
        public const string EVENT_FINISH = "PsiBallBullet.onFinish";

        public float ExplosionRadius { get; private set; }
        public float ExplosionDamage { get; private set; }
        
        public void InitializePsiBall(Item.Psi.PsiPropertiesBall psiPropertiesBall, float damageModificator)
        {
            this._speed = psiPropertiesBall.Speed;
            // Damage is scaled by the modifier: Damage 50 with modifier 1.2 gives 60.
            this.ExplosionDamage = psiPropertiesBall.Damage * damageModificator;
            this.ExplosionRadius = psiPropertiesBall.ExplosionRadius;
            this.Radius = psiPropertiesBall.BallRadius;
            // The visual scale is applied here only when no server is active in this process.
            if (!UnityEngine.Networking.NetworkServer.active)
            {
                InitializePsiBallClient(Radius, ExplosionRadius);
            }
        }
        
        public  void InitializePsiBallClient(float radius, float explosionRadius)
        {
            this.ExplosionRadius = explosionRadius;
            this.Radius = radius;
            // Local scale is set to the diameter on all axes: radius 0.5 gives scale 1.
            float diameter = radius * 2f;
            transform.localScale = new Vector3(diameter, diameter, diameter);
        }

        protected override void SetupFx(GameObject effect, Vector3 position, Quaternion forward,
            bool isShotEffect, FxSettings.Entry.SurfaceTypesE surface)
        {
            base.SetupFx(effect, position, forward, isShotEffect, surface);
            // Only impact effects, not the shot effect, are scaled to the explosion diameter, e.g.
            // explosion radius 3 gives scale 6.
            if (!isShotEffect)
            {
                float diameter = ExplosionRadius * 2f;
                effect.transform.localScale = new Vector3(diameter, diameter, diameter);
            }
        }

        protected override void Finish()
        {
            // Listeners on the server stream get the bullet before it starts fading out.
            CommandsStreams.Server.OnNext(EVENT_FINISH, this);
            StartFadeOut();
        }

        public override void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
        {
            // Spawn data of another type leaves the bullet uninitialised.
            if (!(data.Data is PsiBallSpawnData spawnData))
                return;
            Storage storage = Storage.GetStorage();
            
            Type = WeaponKinds.None;
            DamageType = storage.PsiSettings.DamageType;
            ProjectilesCount = 999999;
            VelocityModifier = 1f;
            ForcePosition = transform.position;
			// Only the value 1 counts as special.
			IsSpecial = spawnData.IsSpecial == 1;
			GroupId = (int) spawnData.GroupId;
			EnemiesCount = (int) spawnData.EnemiesCount;
			Counter = (int) spawnData.Counter;

            Init(transform.position, spawnData.Direction, 0f, spawnData.OwnerId, 0);
            // Radius and scale from the spawn data are applied after Init.
            InitializePsiBallClient(spawnData.Radius, spawnData.ExplosionRadius);
        }

        public override Type GetCustomDataType()
        {
            return typeof(PsiBallSpawnData);
        }

        public override BaseData GetCustomData()
        {
            return PsiBallSpawnData.Create(this);
        }
    }
}
