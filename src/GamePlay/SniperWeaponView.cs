/*
 * Implements the sniper rifle for a unit. A shot uses one round, empties the magazine into a
 * disabled state until it is refilled, and starts a timer that leaves scope mode after a set
 * delay. ClientFire runs Shoot, resolves the hit along the unit's target ray, packs the result
 * into a fire message, spawns local bullets and sends the message to the server. ShootLogic
 * handles that message: the server rebroadcasts it, and every side applies it through the unit.
 * Update must run every frame to advance reloading and the scope timer.
 */
using Assets.Scripts.Common;
using Network;
using Network.Client;
using ServerData;
using ServerSide.Time;
using UnityEngine;

namespace GamePlay
{
    public class SniperWeaponView : WeaponView
    {
        /// <summary>
        /// The client sends with this code and the server broadcasts with it, so both sides must
        /// use the same value.
        /// </summary>
        private const short ShootMessageCode = 2021;

        /// <summary>
        /// Absolute game time at which scope mode ends; zero means no exit is pending.
        /// </summary>
        private float _sniperModeTimer;

        public SniperWeaponView(Item item, Storage storage, Network.Cheats.ICheatsController cheatsController) : base(item, storage, cheatsController)
        {
        }

        public override bool Shoot(bool hasTarget)
        {
            // A Capacity of zero or less means unlimited ammo: nothing is used up and the weapon
            // is never disabled by emptying.
            if (!CanShoot || _disable || _fullReloading)
                return false;
            _isReloaded = false;
            if (Capacity > 0)
                Ammo--;
            _timeSinceLastShot = 0;
            // Emptying the magazine blocks firing until Update has refilled it completely.
            if (Capacity > 0 && Ammo == 0)
                _disable = true;
            _sniperModeTimer = GameTime.Time + Storage.GetStorage().WeaponSettings.SniperRifleDelayAfterShot;
            return true;
        }

        public override void Update(Unit unit, Player player = null)
        {
            if (Ammo < Capacity && Capacity > 0)
            {
                if (!_isReloaded)
                {
                    if (Ammo == 0)
                        _fullReloading = true;
                    _isReloaded = true;
                    SendReloadData();
                }
                // Reloading adds a fraction of a round each frame, and the leftover carries over
                // in _reloadRest. With Capacity 4, ReloadTime 2 and DeltaTime 0.1, each frame adds
                // 0.2, so a round is added every fifth frame.
                var reloadAmount = Capacity / ReloadTime * GameTime.DeltaTime + _reloadRest;
                Ammo = Mathf.Min(Ammo + (int)reloadAmount, Capacity);
                _reloadRest = reloadAmount - (int)reloadAmount;
                // The disabled state is lifted only once the magazine is full again.
                if (_disable && Ammo == Capacity)
                {
                    Reset();
                    _disable = false;
                }
                if (Ammo == Capacity)
                {
                    ResetReload();
                    CommandsStreams.Main.OnNext("AmmoCountData.ammoCountChanged", AmmoCountData.Create((int)Type, this));
                }
            }

            // Runs once after the post-shot delay, then clears the timer so scope mode is turned
            // off only once per shot.
            if (_sniperModeTimer > 0 && _sniperModeTimer < GameTime.Time)
            {
                _sniperModeTimer = 0;
                unit.TurnOffWeaponMode(true);
            }
        }

        protected override void ResetReload()
        {
            base.ResetReload();
            _disable = false;
        }

        public override bool ClientFire(Unit unit)
        {
            if (!unit)
                return false;
            if (!Shoot(unit.HasTarget))
                return false;
            CommandsStreams.Main.OnNext("ShootData.ClientShoot", ShootData.Create(Type));
            CommandsStreams.Main.OnNext("AmmoCountData.ammoCountChanged", AmmoCountData.Create((int)Type, this));
            var bias = unit.GetSniperShotBias();
            var layer = Server.GetLayerMask(unit.gameObject.layer);

            // While a network client is active, a fixed mask replaces the server layer mask in the
            // hit test.
            if (UnityEngine.Networking.NetworkClient.active)
            {
                layer = -5;
            }

            var targetRay = unit.TargetRay;
            var hitData = CalcHit(targetRay, layer, (Groups)unit.GroupId);
            var syncBulletId = unit.GetNextSyncBulletId();
            WeaponFireData data;
            // When nothing is hit, the message carries the aim bias and direction. A unit hit
            // carries the target id, and any other hit carries collider and destructible part
            // indices.
            switch (hitData.Type)
            {
                case HitType.None:
                    data = WeaponFireData.Create(syncBulletId, unit.Id, Type, bias, unit.GetSniperDirection(targetRay, bias));
                    break;
                case HitType.Unit:
                    data = WeaponFireData.Create(syncBulletId, unit.Id, Type, hitData.ColliderIndex, hitData.TargetId);
                    break;
                default:
                    data = WeaponFireData.Create(syncBulletId, unit.Id, Type, hitData.ColliderIndex, hitData.ColliderPartIndex, hitData.HitDestructiblePartId);
                    break;
            }

            CreateSniperClientBullets(unit, hitData.Hit, data.CurrentHitType, hitData.HitUnit, (int)syncBulletId, true);

            if (Utils.IsNetClient())
                IncreaseShotBulletsCount();

            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", ShootMessageCode, data);
            return true;
        }

        public override void ShootLogic(WeaponFireData data, Player player)
        {
            // Only sniper rifle messages are handled, and the rifle is looked up on the player's
            // current unit instead of using this instance.
            if (data.WeaponType != WeaponKinds.sniper_rifle)
            {
                return;
            }

            var weaponView = player.CurrentUnit.GetWeaponByType(WeaponKinds.sniper_rifle);
            if (weaponView == null)
                return;

            // The server relays the shot to all clients with the same code before applying it
            // itself.
            if (Utils.IsNetServer())
            {
                player.CurrentGame.Broadcast(ShootMessageCode, data);
                player.CurrentUnit.IsFiring = true;
            }

            player.CurrentUnit.ShootCommon(weaponView, data, player.Timestamp, player);

        }

        public override void TurnOffWeaponMode(Unit unit, bool changeWeapon = true)
        {
            // Closes the scope view. When changeWeapon is set, it also switches to another weapon
            // if the unit has one.
            CommandsStreams.Main.OnNext("PlayerController.EventSniperScopeChange",
                 false, 0f, WeaponKinds.None);
            if (changeWeapon)
            {
                var nextWeapon = unit.GetAnotherWeapon(WeaponKinds.sniper_rifle);
                if (nextWeapon != null)
                {
                    unit.ChangeWeaponOnClient(nextWeapon.Type);
                }
            }
        }

        /// <summary>
        /// One shot per trigger press; holding the trigger does not repeat fire.
        /// </summary>
        public override bool HasAutoFire()
        {
            return false;
        }
    }
}
