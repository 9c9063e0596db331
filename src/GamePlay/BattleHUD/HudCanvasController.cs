/*
 * Listens on the shared command stream for aiming, consumable, stun, ammo and HUD-state events and
 * turns them into two animator outputs: the isSniper flag on this object's LegacyAnimator and the
 * integer ButtonState on the serialized button animator. Handlers in several places write
 * ButtonState -1, and sniper aim sets it to 6. Consumable events are ignored until a hud-state
 * message reports the Game state. Subscriptions are created in Awake and disposed in OnDestroy,
 * and other code can obtain this instance by publishing EVENT_GET_HUD_CANVAS with a callback.
 */
using System;
using Assets.Scripts.Common;
using BaseScene;
using Common.LegacyAnimator;
using GamePlay.Aiming;
using JetBrains.Annotations;
using Network;
using Tools;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay.BattleHUD
{
    public class HudCanvasController : MonoBehaviour
    {
        /// <summary>
        /// Publishing this command with an Action&lt;HudCanvasController&gt; makes
        /// OnEventGetHudCanvas invoke the callback with this instance; it only answers once Awake
        /// has subscribed.
        /// </summary>
        public const string EVENT_GET_HUD_CANVAS = "HudCanvasController.EventGetHudCanvas";
        public GameObject ContainerDeath;

        [SerializeField] private Animator _buttonAnimator;
        private DebuggableAnimator _debuggableAnimator;
        private LegacyAnimator _animator;
        /// <summary>
        /// Awake also assigns the field, so the lazy GetComponent lookup only matters if the
        /// property is read before Awake.
        /// </summary>
        public LegacyAnimator Animator => _animator != null ? _animator : (_animator = this.GetComponent<LegacyAnimator>());
        public const string ANIM_BOOL_IS_SNIPER = "isSniper";
        /// <summary>
        /// Write-only: the current sniper flag cannot be read back through this property.
        /// </summary>
        public bool IsSniper
        {
            set { Animator.SetBool(ANIM_BOOL_IS_SNIPER, value); }
        }

        private CompositeDisposable _subscriptions;
        private ServerData.Storage _storage;
        /// <summary>
        /// Last value received from Aim.changeStateSniperAim, so the movement stick is toggled only
        /// when the aim state actually flips.
        /// </summary>
        private bool _prevAimValue;
        /// <summary>
        /// Set when the HUD state reaches Game and never cleared here; it gates
        /// OnConsumableChanged.
        /// </summary>
        private bool _gameStarted;

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Awake()
        {
            _debuggableAnimator = new DebuggableAnimator(_buttonAnimator, false);
            _animator = GetComponent<LegacyAnimator>();
            
            _storage = _storage ?? (_storage = ServerData.Storage.GetStorage());
            // Keeping every subscription in one container lets OnDestroy dispose them together, so
            // no handler fires into a destroyed component.
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim),
                CommandsStreams.Main.Subscribe<Action<HudCanvasController>>(EVENT_GET_HUD_CANVAS, OnEventGetHudCanvas),
                CommandsStreams.Main.Subscribe<ConsumableData>("Connector.consumableChanged", OnConsumableChanged),
                CommandsStreams.Main.Subscribe("GrenadeAiming.Disable", OnGrenadeDisable),
                CommandsStreams.Main.Subscribe<int, Unit>("Unit.EventStunStateChange", OnStunStateChange),
                CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged),
                CommandsStreams.Main.Subscribe<HudStateData>("Connector.hudStateChanged", OnHudStateChange)
            };
        }

        private void OnHudStateChange(HudStateData data)
        {
            if (data.State == HudStateData.HudState.Game)
            {
                _gameStarted = true;
            }
        }

        private void OnAmmoCountChanged(AmmoCountData data)
        {
            if (data.WeaponIndex == 1 && data.Ammo == 0)
            {
                _debuggableAnimator.SetInteger("ButtonState", -1);
            }
        }

        private void OnStunStateChange(int state, Unit unit)
        {
            // Only a non-zero stun state on the player's own unit clears the sniper flag; other
            // units and a zero state change nothing.
            if (state != 0)
            {
                if (unit.IsPlayer)
                {
                    IsSniper = false;
                }
            }
        }

        private void OnConsumableChanged(ConsumableData data)
        {
            // Consumable changes that arrive before the Game state are dropped, not queued.
            if (_gameStarted == false)
            {
               return;
            }

            var item = _storage.Items[data.ItemId];
            // The ray check runs first, so a Psi item with the ray property never reaches the
            // grenade branch even when its type is PsiPower.
            var isRay = item.TypeIsPsi() && item.TypeAsPsi().PropertiesIsRay();
            if (isRay)
            {
                IsSniper = data.IsActive;
                MovementStickController.SetVisible(!data.IsActive);
            
                _debuggableAnimator.SetInteger("ButtonState", -1);
            }
            else if (data.Type.IsOneOf(ConsumableType.Grenade, ConsumableType.PsiPower))
            {
                PlayerAimingManager.SetActivated(false);
                PlayerController.SetFireEnabled(false);
                CommandsStreams.Main.OnNext("WeaponFireButton.EventSetEnabled", false);
                CommandsStreams.Main.OnNext("ConsumableListView.EventSetEnabled", false);

                _debuggableAnimator.SetInteger("ButtonState", -1);
                
                // Aiming, firing, the fire button and the consumable list are re-enabled together
                // after FightSettings.DelayAfterThrowGrenade; the coroutine runs on this
                // component.
                StartCoroutine(Utils.CreateDelayedEnumerator(() =>
                {
                    PlayerAimingManager.SetActivated(true);
                    PlayerController.SetFireEnabled(true);
                    CommandsStreams.Main.OnNext("WeaponFireButton.EventSetEnabled", true);
                    CommandsStreams.Main.OnNext("ConsumableListView.EventSetEnabled", true);
                }, _storage.FightSettings.DelayAfterThrowGrenade));
            }
        }
        
        private void OnEventGetHudCanvas(Action<HudCanvasController> callback)
        {
            callback(this);
        }

        /// <summary>
        /// Example: true after false sets isSniper, hides the stick and sets ButtonState 6; a
        /// second true reapplies the flag and 6 but leaves the stick alone.
        /// </summary>
        private void OnChangeSniperAim(bool aim)
        {
            var change = _prevAimValue != aim;
            IsSniper = aim;
            if (change)
            {
                MovementStickController.SetVisible(!aim);
            }

            if (aim)
            {
                _debuggableAnimator.SetInteger("ButtonState", 6);
            }
            else
            {
                _debuggableAnimator.SetInteger("ButtonState", -1);
            }

            // Stored last so the comparison at the top of the next call sees this call's value.
            _prevAimValue = aim;
        }

        private void OnGrenadeDisable()
        {
            // GrenadeAiming.Disable is published by MovementContainer.CancelAiming, so cancelling
            // aim resets the button state here.
            _debuggableAnimator.SetInteger("ButtonState", -1);
        }
    }
}
