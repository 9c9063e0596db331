/*
 * Shared firing logic for weapons. A shot is allowed only after game time has passed _timer. Each
 * accepted shot spends a round from a finite magazine and moves _timer forward by the current
 * dynamic delay. Emptying the magazine disables the weapon until Enable, Reset or a subclass
 * refill clears it. Shots fired back to back feed elapsed time into both DynamicDelay and
 * DynamicScatter, which Update advances every frame. Subclasses supply the aim direction and the
 * bullet prefab.
 */
using Network.Cheats;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace Network
{
    public abstract class AbstractWeapon : IWeapon
    {
        /// <summary>
        /// Game time at which the next shot becomes possible. Shoot rejects every call while this
        /// value is at or ahead of the clock.
        /// </summary>
        protected float _timer;
        protected float _fireTime;
        protected Item _item;
        protected float _lastShotTime;

        protected Network.Cheats.ICheatsController _cheatsController;
        protected bool _disable;

        protected float _reloadRest;
        protected bool _isReloaded;
        protected bool _needTarget;
        protected bool _fullReloading;

        protected AbstractWeapon()
        {
            _timer = ServerSide.Time.GameTime.Time;
        }

        public virtual int Id
        {
            get { return _item != null ? _item.Id : -1; }
            // Writes are ignored, so the id always comes from the item, or is -1 when there is
            // none.
            set { }
        }

        public WeaponKinds Type { get; protected set; }

        public DamageTypes DamageType { get; set; }

        public int Ammo { get; set; }

        public int SpecialCapacity { get; protected set; }

        public float SpecialDuration { get; protected set; }

        public int Capacity { get; set; }

        public int Projectiles { get; set; }

        public float ReloadTime { get; set; }

        /// <summary>
        /// Коэффициент замедления у быстро стреляющего оружия
        /// </summary>
        public float VelocityModifier { get; set; }

        public int EnemiesCount { get; set; }

        public int SpecialBulletCount { get; set; }

        public float Delay { get; set; }

        public WeaponDynamicProperty DynamicDelay { get; protected set; }

        public WeaponDynamicProperty DynamicScatter { get; protected set; }

        
        public virtual bool Shoot(bool hasTarget)
        {
            if (!hasTarget && _needTarget)
            {
                return false;
            }

            if (CanShoot == false || _timer >= ServerSide.Time.GameTime.Time || _disable || _fullReloading)
            {
                return false;
            }

            _isReloaded = false;
            if (Capacity > 0)
            {
                Ammo--;
            }

            // _timer is already behind the clock at this point, so this test catches shots taken
            // within 0.1 s of the earliest allowed moment. Only those shots add the time since the
            // previous shot to the delay and scatter durations.
            if (ServerSide.Time.GameTime.Time - _timer < 0.1f) //время когда игрок ведет огонь без остановки
            {
                float passed = ServerSide.Time.GameTime.Time - _lastShotTime;

                DynamicDelay.ShootDuration += passed;
                DynamicScatter.ShootDuration += passed;
            }

            _lastShotTime = ServerSide.Time.GameTime.Time;

            ResetTimer();
            
            // A Capacity of zero or less means there is no magazine, so ammo is neither spent nor
            // checked.
            if (Capacity > 0 && Ammo == 0)
            {
                _disable = true;
            }
            
            return true;
        }

        public virtual void Update(Client.Player player, Unit unit, int index, bool isAiming, bool isFirePressed)
        {
            DynamicDelay.UpdateLogic();
            DynamicScatter.UpdateLogic();
        }

        public abstract Vector3 GetDirection(Unit unit, int index, Ray ray, Vector3 origin);

        public abstract GameObject GetBulletPrefab(Unit unit, Vector3 position, ref bool isSpecialShot);

        public void Enable()
        {
            _disable = false;
        }

        public void Reload()
        {
            Reset();
        }

        public bool IsFull()
        {
            return Ammo == Capacity;
        }

        /// <summary>
        /// Refills the magazine, lets the weapon fire at once and drops any fractional reload
        /// progress.
        /// </summary>
        public void Reset()
        {
            Ammo = Capacity;
            _timer = ServerSide.Time.GameTime.Time;
            _reloadRest = 0;
        }

        public bool CanShoot
        {
            // An empty weapon can still shoot when Capacity is zero or less or the endless-ammo
            // cheat is on. A full reload blocks shooting in every case.
            get { return _fullReloading == false && (Ammo > 0 || Capacity <= 0 || (_cheatsController != null && _cheatsController.EndlessAmmo)); }
        }

        public void ResetTimer()
        {
            float delay = Mathf.Max(0, DynamicDelay.GetValue());

            // Example: with _timer 10.0, delay 0.2 and clock 10.05, _timer becomes 10.2 and the
            // cadence stays steady. If the clock is already 12, the sum 10.2 is stale, so the next
            // allowed shot is reset to 12.2.
            _timer += delay;

            if (_timer < ServerSide.Time.GameTime.Time)
            {
                _timer = ServerSide.Time.GameTime.Time + delay;
            }

            // The delay itself also counts toward both durations.
            DynamicDelay.ShootDuration += delay;
            DynamicScatter.ShootDuration += delay;
        }
    }
}
