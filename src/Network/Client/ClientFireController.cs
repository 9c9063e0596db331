/*
 * Drives the local player's firing on the client. Each UpdateLogic tick calls Fire, which updates
 * the current weapon and, when fire is pressed and nothing blocks it, spawns client bullets.
 * OnEnabled subscribes to CommandsStreams.Main events that set the lock, stun and psi-lock flags
 * and start consumable preparation; Dispose releases those subscriptions. ConsumablePrepare builds
 * a consumable, runs its client consume and fire steps, and queues a callback. OnEvent passes each
 * animation event to that callback until it returns true. SetUnit supplies the unit that the tick
 * and the event handlers act on.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using Network.AI;
using Network.Client.Consumable;
using UnityEngine;
using UnityEngine.Networking;
using Yarx;
using Yarx.Subjects;

namespace Network.Client
{
    public class ClientFireController : IUpdatable, IDisposable, IHasUpdate
    {
        /// <summary>
        /// Fire is blocked by either the external lock (EVENT_LOCK_FIRE or game over) or a stun.
        /// </summary>
        public bool IsLock { get { return _isLock || _isStun; } }
        public bool IsAiming;
        public bool IsFirePressed;

        public const string EVENT_ANIM_EVENT = "ClientFireController.AnimEvent";
        public const string EVENT_CONSUME_PREPARE_CLIENT = "ClientFireController.ConsumePrepareClient";
        public const string EVENT_PSI_PREPARE_CLIENT = "ClientFireController.PsiPrepareClient";
        public const string EVENT_LOCK_FIRE = "ClientFireController.LockFire";

        private Unit _unit;
        private bool _isLock;
        private bool _isStun;
        private CompositeDisposable _subscriptions;
        private bool _isLockPsi;
        /// <summary>
        /// Pending animation-event callbacks, one per prepared consumable. OnEvent drops each
        /// callback once it returns true.
        /// </summary>
        private readonly List<Func<string, bool>> _consumableActions = new List<Func<string, bool>>();

        public void SetUnit(Unit unit)
        {
            _unit = unit;
        }

        private void Fire()
        {
            if (_unit == null || !_unit.IsAlive)
            {
                return;
            }
            if (_unit.CurrentWeapon == null)
            {
                return;
            }
            // Sniper rifles return before their Update or Shoot is ever called from this path.
            if (_unit.CurrentWeapon.Type == ServerData.WeaponKinds.sniper_rifle)
            {
                return;
            }

            // The weapon is updated on every tick before the fire checks run, even when fire is
            // not pressed or the unit is locked.
            _unit.CurrentWeapon.Update(null, _unit, 0, IsAiming, IsFirePressed);

            // The checks short-circuit, so Shoot runs only when fire is pressed, the unit is not
            // locked and it is not reloading. Its argument tells whether the unit has a target. If
            // Shoot returns false, no bullets are created.
            if (!IsFirePressed || IsLock || _unit.IsReloading() || !_unit.CurrentWeapon.Shoot(_unit.GetTarget() != null))
            {
                return;
            }
            _unit.IsFiring = true;
            _unit.CreateClientBullets(_unit.CurrentWeapon);
        }

        public void ConsumablePrepare(ServerData.Item item, Vector3? target, int count = 0)
        {
            // Unit is a Unity object, so this test treats a destroyed unit the same as null.
            if (!_unit)
            {
                return;
            }
            // Only the player's own unit on an active client prepares consumables.
            if (!NetworkClient.active || !_unit.IsPlayer)
            {
                return;
            }
            // The consumable is always built with a count of one. The count argument goes to
            // ConsumeClient instead.
            var consumable = BaseConsumable.Create(item, 1);
            consumable.ConsumeClient(_unit, false, count);
            // Passing true for isPrepareFinished makes Impact subclasses fire the PrepareFinish
            // trigger straight away.
            consumable.FireClient(_unit, item, target, true);
            // The closure captures item and target. It stays queued until OnAnimEventClient
            // returns true; for example, Grenade returns false for every event except
            // "GrenadeThrown".
            _consumableActions.Add(eventName => consumable.OnAnimEventClient(eventName, _unit, item, target));
        }

        public void UpdateLogic()
        {
            if (!_unit)
            {
                return;
            }
            if (NetworkClient.active && _unit.IsAlive)
            {
                Fire();
            }
        }

        public void OnEvent(string mecanimEvent)
        {
            if (_consumableActions.Count <= 0)
            {
                return;
            }
            // RemoveAt inside the loop steps i back, so the next entry, which moves into slot i,
            // is also called for this event.
            for (var i = 0; i < _consumableActions.Count; i++)
            {
                if (_consumableActions[i] == null)
                {
                    _consumableActions.RemoveAt(i);
                    i--;
                }
                else
                {
                    // Example: with the list [grenade, base consumable] and the event "Footstep",
                    // the grenade returns false and stays at index 0. The base consumable returns
                    // true for any event, so it is removed.
                    var result = _consumableActions[i].Invoke(mecanimEvent);
                    if (result)
                    {
                        _consumableActions.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        public void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void OnEnabled()
        {
            // All subscriptions go into one composite so that Dispose releases them in a single
            // call.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<string>(EVENT_ANIM_EVENT, OnEvent),
                CommandsStreams.Main.Subscribe<ServerData.Item, Vector3?>(EVENT_CONSUME_PREPARE_CLIENT, OnConsumePrepare),
                CommandsStreams.Main.Subscribe<ServerData.Item, int>(EVENT_PSI_PREPARE_CLIENT, OnPsiPrepare),
                CommandsStreams.Main.Subscribe<bool>(EVENT_LOCK_FIRE, OnLockFire),
                CommandsStreams.Main.Subscribe<int, Unit>(Unit.EVENT_STUN_STATE_CHANGE, OnStunLockFire),
                CommandsStreams.Main.Subscribe<GameOverData>(nameof(Connector) + ".gameOver", OnGameOver),
                CommandsStreams.Main.Subscribe<bool, int>(nameof(PlayerController) + ".fire", OnFire),
            };
        }

        public void SetPsiLock(bool isLock)
        {
            _isLockPsi = isLock;
        }

        /// <summary>
        /// Only presses with weapon index 1 affect psi. While that button is held, the psi lock is
        /// set and OnPsiPrepare ignores requests.
        /// </summary>
        private void OnFire(bool pressed, int weaponIndex)
        {
            if(weaponIndex == 1)
            {
                _isLockPsi = pressed;
            }
        }

        private void OnGameOver(GameOverData data)
        {
            // Game over uses the same flag as EVENT_LOCK_FIRE, so only a later lock event carrying
            // false clears it.
            OnLockFire(true);
        }

        private void OnLockFire(bool isLock)
        {
            _isLock = isLock;
            if (_isLock)
            {
                // Locking also clears IsFiring at once, so the unit does not stay in its firing
                // state.
                _unit.IsFiring = false;
            }
        }

        /// <summary>
        /// Any nonzero stun value counts as stunned. Events for any unit other than _unit are
        /// ignored.
        /// </summary>
        private void OnStunLockFire(int stunVal, Unit unit)
        {
            if (unit != _unit)
            {
                return;
            }
            _isStun = stunVal != 0;
            if (_isStun)
            {
                _unit.IsFiring = false;
            }
        }

        /// <summary>
        /// Psi requests carry a count but no target, so the consumable is prepared with a null
        /// target.
        /// </summary>
        private void OnPsiPrepare(ServerData.Item item, int count)
        {
            if(!_isLockPsi)
            {
                ConsumablePrepare(item, null, count);
            }
        }

        private void OnConsumePrepare(ServerData.Item item, Vector3? target)
        {
            ConsumablePrepare(item, target);
        }

        public void SetFireState(bool isFire, bool isAiming)
        {
            if (!_unit)
            {
                return;
            }
            // When isAiming is true, the method returns before anything is stored. As a result,
            // this method only ever writes false to IsAiming.
            if (!NetworkClient.active || isAiming)
            {
                return;
            }
            if (_unit.IsAlive)
            {
                if (!isFire)
                {
                    _unit.IsFiring = false;
                }
                IsFirePressed = isFire;
                IsAiming = isAiming;
            }
            else
            {
                // A dead unit has all of its fire state cleared, whatever isFire says.
                _unit.IsFiring = false;
                IsFirePressed = false;
                IsAiming = false;
            }
        }
    }
}
