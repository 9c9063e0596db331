/*
 * Concrete weapon built by four factories: from a player's equipped weapon info on the server,
 * from an item id for the client, from bot data on the server and from a bot id on the client. The
 * two client variants fill only the fields used to show shots and skip Reset. GetDamage turns a
 * hit distance into a Damage object through a distance modifier and the weapon's damage type.
 * Update charges special bullets while the held weapon keeps firing, and refills the magazine
 * gradually while reporting reload progress to the player.
 */
using static Assets.Prototype.Gameplay.WaveDescription;
using GamePlay;
using Network.Cheats;
using static Network.Server;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace Network
{
    public class Weapon : AbstractWeapon
    {
        /// <summary>
        /// Distance-based damage scaling. Shotguns built from an item get the falloff version;
        /// every other weapon keeps the default from WeaponDamageModifier.Create.
        /// </summary>
        private WeaponDamageModifier _modifier;

        /// <summary>
        /// Shared defaults: both modifiers start at 1 and the shot timer starts at the current game
        /// time.
        /// </summary>
        private Weapon()
        {
            _modifier = WeaponDamageModifier.Create();
            _timer = ServerSide.Time.GameTime.Time;
            VelocityModifier = 1;
            MovementAccuracyModifier = 1;
        }

        private Weapon(Item item, ServerData.Storage storage, Network.Cheats.ICheatsController cheatsController) : this()
        {
            _cheatsController = cheatsController;
            _item = item;

            // The bot factories call the parameterless constructor, so they never get the shotgun
            // falloff.
            if (item.TypeAsWeapon().Kind.Type == WeaponKinds.shot_gun)
            {

              _modifier = ShotgunDamageModifier.Create(storage);
                
            }
        }

        public static Weapon Create(ServerSide.UserInfoComponents.WeaponInfo info, ServerData.Storage storage,
            Network.Cheats.ICheatsController cheatsController)
        {
            Weapon weapon = new Weapon(info.Item, storage, cheatsController);

            WeaponTypes kind = info.ItemWeapon.Kind;

            weapon.Type = kind.Type;
            weapon.Capacity = info.GetAmmo();
            weapon.SpecialCapacity = info.GetSpecialAmmo();
            weapon.Damage = info.GetDamage();
            weapon.SpecialDamage = info.GetSpecialDamage();
            weapon.SpecialDuration = info.GetSpecialDuration();
            weapon.DelayAfterStand = storage.WeaponSettings.AfterStandPlayerShotDelayTime;
            // A fire rate of 5 gives a Delay of 0.2.
            weapon.Delay = 1 / info.GetFireRate();
            weapon.RecoilAngle = storage.WeaponSettings.WeaponRecoilAngle;
            weapon.RecoilRange = storage.WeaponSettings.WeaponRecoilDirection;
            weapon.Recoil = info.GetRecoil();
            weapon.ReloadTime = info.GetReloadTime();
            weapon._needTarget = kind.NeedTarget;
            weapon.MovementAccuracyModifier = kind.MovementAccuracyModifier;
            weapon.Sensitivity = info.GetAimSensitivity();
            weapon.EnemiesCount = info.GetEnemiesCount();
            weapon.Projectiles = info.GetProjectiles();
            weapon.IronSightFov = info.GetFov();
            weapon.CurrentZoomMode = ZoomMode.ThirdPerson;
            weapon.DamageType = info.ItemWeapon.DamageType;
            weapon.IsHasAutomaticFireMode = !info.ItemWeapon.NoAutomaticFiringMode;
            weapon.PrefabPath = info.Item.Prefab;
            weapon.CritChance = info.GetCritChance();
            weapon.CritMultiplier = info.GetCritMult();
            weapon.VerticalScatter = info.GetVerticalScatter();
            
            float scatterFrom = info.GetScatter();
            // The scatter range runs from the base value to the base times 1 + Percent / 100, and
            // ScatterChange.Data is passed along with it.
            float multiplier = 1 + info.ItemWeapon.ScatterChange.Data.Percent / 100;
            
            weapon.DynamicScatter = new WeaponDynamicProperty(
                scatterFrom,
                scatterFrom * multiplier,
                info.ItemWeapon.ScatterChange.Data
            );
            
            // The delay target is 1 / (rate × multiplier), so a multiplier above 1 shortens the
            // delay. Rate 5 with multiplier 2 gives 0.1 s against a base of 0.2 s.
            multiplier = 1 + info.ItemWeapon.FireRateChange.Data.Percent / 100;
            
            weapon.DynamicDelay = new WeaponDynamicProperty(
                weapon.Delay,
                1 / (info.GetFireRate() * multiplier),
                info.ItemWeapon.FireRateChange.Data
            );

            // Kinds not listed keep a ReloadDelay of 0, which gives StandState no cooldown between
            // shots.
            switch (weapon.Type)
            {
                case WeaponKinds.shot_gun:
                    weapon.ReloadDelay = storage.WeaponSettings.ShotgunReloadDelay;
                    break;
                case WeaponKinds.submachine_gun:
                    weapon.ReloadDelay = storage.WeaponSettings.AssaultRifleReloadDelay;
                    break;
                case WeaponKinds.machine_gun:
                    weapon.ReloadDelay = storage.WeaponSettings.MachinegunReloadDelay;
                    break;
                case WeaponKinds.sniper_rifle:
                    weapon.ReloadDelay = storage.WeaponSettings.SniperRifleReloadDelay;
                    break;
            }

            // Fills the magazine and opens the timer so the new weapon can fire at once.
            weapon.Reset();

            return weapon;
        }
        
        /// <summary>
        /// Client-side copy built from an item id alone. It has no cheats controller and no damage
        /// or special values, and Reset is not called, so Ammo is left unfilled.
        /// </summary>
        public static Weapon CreateClientWeapon(int weaponId, ServerData.Storage storage)
        {
            Item item = storage.Items[weaponId];
            Weapon weapon = new Weapon(item, storage, null);
            
            float scatter = item.GetScatter();
            ServerData.Item.ItemWeapon itemWeapon = item.TypeAsWeapon();
            float multiplier = 1 + itemWeapon.ScatterChange.Data.Percent / 100;

            weapon.Type = itemWeapon.Kind.Type;
            weapon.DynamicScatter = new WeaponDynamicProperty(
                    scatter, 
                    scatter * multiplier, 
                    itemWeapon.ScatterChange.Data
            );
            weapon.VerticalScatter = item.GetVerticalScatter();
            weapon.PrefabPath = item.Prefab;
            weapon.Projectiles = item.GetProjectiles();
            weapon.DamageType = itemWeapon.DamageType;
            weapon.EnemiesCount = item.GetEnemiesCount();
            weapon.Capacity = item.GetAmmo();
            weapon.Delay = 1 / item.GetFireRate();
            weapon._needTarget = itemWeapon.Kind.NeedTarget;
            weapon.ReloadTime = item.GetReloadTime();
            
            // For shotguns, both ends of the delay range add ReloadTime. Rate 2 with ReloadTime
            // 0.5 gives 0.5 + 0.5 = 1.0 s between shots.
            if (weapon.Type == WeaponKinds.shot_gun)
            {
                multiplier = 1 + itemWeapon.FireRateChange.Data.Percent / 100;
            
                weapon.DynamicDelay = new WeaponDynamicProperty(
                    weapon.Delay + weapon.ReloadTime,
                    1 / (item.GetFireRate() * multiplier) + weapon.ReloadTime,
                    itemWeapon.FireRateChange.Data
                );
            }
            else
            {
                multiplier = 1 + itemWeapon.FireRateChange.Data.Percent / 100;
            
                weapon.DynamicDelay = new WeaponDynamicProperty(
                    weapon.Delay,
                    1 / (item.GetFireRate() * multiplier),
                    itemWeapon.FireRateChange.Data
                );
            }
            
            

            return weapon;
        }
        
        /// <summary>
        /// Server bot weapon. Damage comes from bot storage scaled by the bot's multiplier, special
        /// shots deal the same damage, and the damage type is physical.
        /// </summary>
        public static Weapon CreateBotWeapon(ServerData.Storage storage, BotData description)
        {
            Weapon weapon = new Weapon();

            ServerData.Bot bot = description.StorageBot;
            BotInfo botInfo = description.Info;
            ServerData.Units unit = storage.Units[botInfo.UnitId];

            weapon.PrefabPath = unit.WeaponPrefab;
            // A Capacity of 0 removes the magazine: Shoot never spends ammo, CanShoot stays true
            // and Update never refills.
            weapon.Capacity = 0;
            weapon.Damage = bot.WeaponDamage * botInfo.DamageMultiplier;
            weapon.SpecialDamage = weapon.Damage;
            weapon.Projectiles = bot.WeaponBulletsCount;
            weapon.Delay = 1 / bot.WeaponFireRate;
            weapon.ReloadTime = botInfo.ReloadTime;
            weapon.DamageType = storage.DamageTypesMap[DamageTypeCode.Physical];
            weapon._item = description.StorageBot.Weapon;

            float scatter = bot.WeaponScatter;

            // Equal start and end values keep scatter and delay constant for bots.
            weapon.DynamicScatter = new WeaponDynamicProperty(scatter, scatter, 0f, 0f);
            weapon.DynamicDelay = new WeaponDynamicProperty(weapon.Delay, weapon.Delay, 0f, 0f);
            weapon.Reset();

            return weapon;
        }
        
        /// <summary>
        /// Display-only bot weapon. Prefab, scatter, projectiles, physical type and a single target
        /// are set, while damage, Delay and ammo keep their defaults and Reset is not called.
        /// </summary>
        public static Weapon CreateClientBotWeapon(int botId, ServerData.Storage storage)
        {
            Weapon weapon = new Weapon();
            ServerData.Bot botStorage = storage.Bots[botId];
            ServerData.Units unitStorage = botStorage.Unit;

            weapon.PrefabPath = unitStorage.WeaponPrefab;

            float scatter = botStorage.WeaponScatter;

            weapon.DynamicScatter = new WeaponDynamicProperty(scatter, scatter, 0f, 0f);
            weapon.Projectiles = botStorage.WeaponBulletsCount;
            weapon.DamageType = storage.DamageTypesMap[DamageTypeCode.Physical];
            weapon.EnemiesCount = 1;
            weapon._item = botStorage.Weapon;
            
            return weapon;
        }

        public float Damage { get; private set; }
        public float SpecialDamage { get; private set; }
        public int CoolingCount { get; private set; }
        public float Sensitivity { get; private set; }
        public float RecoilAngle { get; private set; }
        public float RecoilRange { get; private set; }
        public float Recoil { get; private set; }
        public bool IsHasAutomaticFireMode { get; private set; }
        /// <summary>
        /// Returns the crit multiplier unchanged.
        /// </summary>
        public float HitMultiplier { get { return CritMultiplier; } }
        public float CritMultiplier { get; private set; }
        public float CritChance { get; private set; }
        public float IronSightFov { get; private set; }
        public ZoomMode CurrentZoomMode { get; private set; }
        public float ReloadDelay { get; private set; }
        public string PrefabPath { get; private set; }
        /// <summary>
        /// Current value of the dynamic scatter.
        /// </summary>
        public float ScatterAngle { get { return DynamicScatter.GetValue(); } }
        public float VerticalScatter { get; set; }
        public float MovementAccuracyModifier { get; private set; }

        private float DelayAfterStand { get; set; }

        public bool NeedTarget
        {
            get { return _needTarget; }
        }

        public override Vector3 GetDirection(Unit unit, int index, Ray ray, Vector3 origin)
        {
            return unit.GetDirection(
                index, ray, origin, 
                ScatterAngle, 
                VerticalScatter, 
                MovementAccuracyModifier,
                Type, 
                Projectiles
            );
        }

        public override GameObject GetBulletPrefab(Unit unit, Vector3 position, ref bool isSpecialShot)
        {
            return unit.GetBulletPrefab(this, position, ref isSpecialShot);
        }

        /// <summary>
        /// The distance modifier scales normal or special damage, and the result is truncated to an
        /// integer. When a damage type is set, it splits that value into immediate and over-time
        /// parts for the body part. Without a type, all of it is immediate physical damage.
        /// </summary>
        public Damage GetDamage(float distance, bool isSpecial, BodyParts bodyPart = BodyParts.None)
        {
            int damage = (int)_modifier.GetDamage(isSpecial ? SpecialDamage : Damage, distance);
            
            int shortDamage = damage;
            int longDamage = 0;
            DamageTypeCode code = DamageTypeCode.Physical;
            
            if (DamageType != null)
            {
                code = DamageTypeCodeCreator.Create(DamageType.Code);

                DamageType.GetDamages(bodyPart, damage, out shortDamage, out longDamage);
            }
            
            Damage output = new Damage(code, Grenade.TypeE.None, bodyPart, shortDamage, longDamage);

            return output;
        }

        /// <summary>
        /// Same as the overload above, but the split also takes the target into account and happens
        /// only when both the type and the target are present.
        /// </summary>
        public Damage GetDamage(float distance, bool isSpecial, BodyParts bodyPart, Client.Player target)
        {
            int damage = (int) _modifier.GetDamage(isSpecial ? SpecialDamage : Damage, distance);
            int shortDamage = damage;
            int longDamage = 0;
            DamageTypeCode code = DamageTypeCode.Physical;

            if (DamageType != null && target != null)
            {
                code = DamageTypeCodeCreator.Create(DamageType.Code);
                DamageType.GetDamages(bodyPart, target, damage, out shortDamage, out longDamage);
            }

            Damage output = new Damage(code, Grenade.TypeE.None, bodyPart, shortDamage, longDamage);

            return output;
        }

        /// <summary>
        /// Base damage times fire rate: Damage 30 with Delay 0.2 gives 150.
        /// </summary>
        public float DamagePerSecond()
        {
            return Damage / Delay;
        }

        public override void Update(Network.Client.Player player, Unit unit, int index, bool isAiming, bool isFirePressed)
        {
            DynamicDelay.UpdateLogic();
            DynamicScatter.UpdateLogic();

            // _timer is the next allowed shot time, so refilling waits a full Delay beyond it.
            // With _timer 10 and Delay 0.2, nothing refills before 10.2.
            float time = _timer + Delay;

            // Special-shot charging runs only when a player is given and the weapon has special
            // capacity.
            if (player != null && SpecialCapacity > 0)
            {
                bool isCharging = false;

                // Only the weapon the player currently holds charges. It charges while fire is
                // held or within a Delay of the last shot.
                if (player.Weapon.Id == Id)
                {
                    if (isFirePressed || time >= ServerSide.Time.GameTime.Time)
                    {
                        if (Ammo > 0 && _disable == false)
                        {
                            // Charge time builds up only while no special bullets are loaded and
                            // either a target exists or none is needed. It uses Time.deltaTime
                            // rather than the game clock's DeltaTime.
                            if (SpecialBulletCount == 0)
                            {
                                if (player.HasTarget || !_needTarget)
                                {
                                    _fireTime += Time.deltaTime;
                                }
                            }
                            
                            // Once the charge reaches SpecialDuration, the full special capacity
                            // loads and the charge starts again from zero.
                            if (_fireTime >= SpecialDuration)
                            {
                                SpecialBulletCount = SpecialCapacity;
                                _fireTime = 0;
                            }
                          
                            isCharging = true;
                        }
                    }
                }

                if (!isCharging)
                {
                    _fireTime = 0;
                    // When not charging, the charge is lost and the special bullets are cleared.
                    // If SpecialDuration is zero or less, the special bullets are refilled to full
                    // instead.
                    SpecialBulletCount = SpecialDuration > 0 ? 0 : SpecialCapacity;
                }
            }

            // Aiming a sniper rifle holds back the refill.
            bool isSnipeAiming = isAiming && Type == WeaponKinds.sniper_rifle;

            if (Ammo < Capacity && Capacity > 0 && time < ServerSide.Time.GameTime.Time && isSnipeAiming == false)
            {
                // The first refill frame of a reload runs the one-time setup. Shoot clears
                // _isReloaded, so firing mid-reload repeats the setup.
                if (_isReloaded == false)
                {
                    // An empty magazine starts a full reload, which blocks shooting until the
                    // magazine is full again.
                    if (Ammo == 0)
                    {
                        _fullReloading = true;
                    }
                    
                    _isReloaded = true;
                    unit.IsFiring = false;
  
                    if (player != null)
                    {
                        // Remaining reload time in seconds. Example: ReloadTime 2, Capacity 10,
                        // Ammo 4 and no carry give 2 × 6 / 10 = 1.2.
                        float factorInvert = Mathf.Max(0, (ReloadTime * (Capacity - Ammo) - _reloadRest) / Capacity);
                        
                        player.Send(PacketCode.Reload, ReloadData.Create(index, factorInvert, ReloadTime, Type));
                        if (Ammo == 0 && player.Weapon.Id == Id && player.Alive)
                        {
                            player.StartReload();
                        }
                        
                    }
                }

                // Rounds come back at Capacity / ReloadTime per second, plus the fraction carried
                // over. Example: Capacity 10, ReloadTime 2 and a frame delta of 0.05 give 0.25 per
                // frame, so one round lands every fourth frame.
                float additional = Capacity / ReloadTime * ServerSide.Time.GameTime.DeltaTime + _reloadRest;

                Ammo = Mathf.Min(Ammo + (int)additional , Capacity);
                // The fractional part is kept so that short frames lose no progress.
                _reloadRest = additional - (int)additional;

                // A weapon disabled by emptying its magazine comes back only when full, and its
                // timer restarts at the current time.
                if (_disable && Ammo == Capacity)
                {
                    _timer = ServerSide.Time.GameTime.Time;
                    _disable = false;
                }

                if (Ammo == Capacity)
                {
                    _reloadRest = 0;
                    _isReloaded = false;
                    // A dead player unit holding fire does not resume firing; in every other case,
                    // firing follows the fire button again.
                    bool dead = unit.IsPlayer && !unit.IsAlive && isFirePressed;

                    if (dead == false)
                    {
                        unit.IsFiring = isFirePressed;
                    }

                    _fullReloading = false;
                    
                    if (player != null)
                    {
                        player.StopReload();
                    }
                }
            }
        }
    }
}
