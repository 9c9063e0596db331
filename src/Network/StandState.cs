/*
 * Standing firing state. Fire reacts to input: semi-automatic weapons need one press to aim and
 * zoom and a second press to shoot, and consumables that take the press block weapon fire.
 * UpdateLogic runs every frame, counts down the shot cooldown taken from the weapon's ReloadDelay,
 * and fires automatic weapons while fire is held. OnEnter waits until the player has a unit, and
 * leaving resets aim and zoom.
 */
using System;
using Network.Client;
using static Network.Server;
using ServerData;
using UnityEngine;

namespace Network
{
    public class StandState : PlayerState
    {
        /// <summary>
        /// Cooldown in seconds before the next shot, set from ReloadDelay after each attempt.
        /// </summary>
        private float _timer;
        /// <summary>
        /// Set once an automatic shot succeeds. Fire uses it to play the shot-end sound when fire
        /// is released, and OnEnter clears it.
        /// </summary>
        private bool _shot;
        private float _standUpTimer;
        /// <summary>
        /// Set when OnEnter ran without a unit, so UpdateLogic repeats OnEnter once a unit exists.
        /// </summary>
        private bool _shouldCallOnEnterLater;
        /// <summary>
        /// Result of the latest Fire call. While it is true, UpdateLogic fires no automatic shots.
        /// </summary>
        private bool _consumablesOnFire;

        public StandState(Client.Player player) : base(player)
        {
        }

        public override void OnEnter()
        {
            if (Player.CurrentUnit == null)
            {
                _shouldCallOnEnterLater = true;

                return;
            }

            Player.CurrentUnit.CurrentPose = Pose.Stand;
            Player.IsAiming = false;
            _shot = false;
        }

        public override void OnExit()
        {
            if (Player.CurrentUnit == null || Player.Weapons.Count == 0)
            {
                return;
            }

            if (Player.FirePressed && Player.Weapon.IsHasAutomaticFireMode)
            {
                Player.PlayerShootEndSound();
            }

            // Any player type other than Player drops into the Sit pose on leaving.
            if (Player.Type != Client.Player.PlayerType.Player)
            {
                Player.CurrentUnit.CurrentPose = Pose.Sit;
            }

            Player.CurrentUnit.Zoom(false);
            Player.IsAiming = false;
        }

        public override void UpdateLogic()
        {
            if (_shouldCallOnEnterLater && Player.CurrentUnit != null)
            {
                _shouldCallOnEnterLater = false;
                OnEnter();
            }
            
            
            Weapon weapon = Player.Weapon;

            // Covers both the shot delay and a weapon with zero reload delay. The zoom is dropped
            // once the delay runs out on a weapon that cannot shoot, and nothing else happens
            // until the delay has passed.
            if (_timer > 0 || (!weapon.CanShoot && Mathf.Approximately(weapon.ReloadDelay, 0f)))
            {
                _timer -= ServerSide.Time.GameTime.DeltaTime;

                if (_timer <= 0 && !weapon.CanShoot)
                {
                    Player.CurrentUnit.Zoom(false);
                }

                return;
            }
            
            if (_consumablesOnFire)
            {
                return;
            }

            if (weapon.CanShoot && Player.FirePressed && weapon.IsHasAutomaticFireMode)
            {
                if (Shoot())
                {
                    _shot = true;
                }

                // The cooldown restarts even when the shot was refused.
                _timer = weapon.ReloadDelay;
            }
        }

        public override void Move(MoveData data)
        {
        }

        public override void Down()
        {
            Player.DownImpl();
        }

        public override void ChangeWeapon()
        {
            Player.IsAiming = false;
            Player.ChangeWeaponImpl();
        }

        public override void Fire()
        {
            _consumablesOnFire = Player.ConsumablesOnFire();

            if (_consumablesOnFire)
            {
                return;
            }
            
            Weapon weapon = Player.Weapon;

            // Only semi-automatic weapons fire here; automatic weapons fire from UpdateLogic.
            if (weapon.CanShoot && !weapon.IsHasAutomaticFireMode)
            {
                if (Player.FirePressed)
                {
                    if (Player.IsAiming)
                    {
                        Shoot();
                        _timer = weapon.ReloadDelay;
                        // Aiming stays on only while the weapon can still shoot, so an emptied
                        // weapon needs a fresh press to aim again.
                        Player.IsAiming = weapon.CanShoot;
                    }
                    else
                    {
                        Player.IsAiming = true;

                        Player.CurrentUnit.Zoom(true);
                    }
                }
            }
            else if (_shot && !Player.FirePressed)
            {
                // Runs for automatic weapons, or for a weapon that cannot shoot, once fire is
                // released after an earlier successful automatic shot.
                Player.PlayerShootEndSound();
            }
        }

        public override void Consume(Client.Consumable.BaseConsumable consumable)
        {
            // Zoom and aim are dropped only when there is something to consume.
            if (consumable.Count > 0)
            {
                Player.CurrentUnit.Zoom(false);
                Player.IsAiming = false;
            }
        }

        public override void Hide()
        {
            base.Hide();

            Player.SitImpl();
        }

        private bool Shoot()
        {
            return Player.ShootImpl();
        }
    }
}
