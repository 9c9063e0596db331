/*
 * Handles the movement-area controls: it shows or hides the fire-input object, cancels grenade or
 * psi aiming, and turns one fire click into a press and a release on the player controller. Sniper
 * aim state, tracked from Aim.changeStateSniperAim, decides which weapon index a fire click uses
 * and whether a cancel also changes weapon. When weapon index 1 runs out of ammo the movement
 * stick is shown again. Subscriptions live from Awake to OnDestroy.
 */
using Assets.Scripts.Common;
using Common.LegacyAnimator;
using Yarx;
using Yarx.Subjects;
using UnityEngine;
using Network;

namespace GamePlay.BattleHUD
{
    public class MovementContainer : MonoBehaviour
    {
        public const string EVENT_CANCEL_AIMING = "MovementContainer.cancelAiming";
        /// <summary>
        /// Publishing true or false here activates or deactivates _fireInput; the message is
        /// ignored when none is assigned.
        /// </summary>
        public const string EVENT_SET_FIRE_INPUT_ACTIVE = "MovementContainer.EventSetFireInputActive";

        [SerializeField] private GameObject _fireInput;

        private CompositeDisposable _subscriptions;
        private bool _isSniperAim;
        private bool _hasSniperRifle;
        private ConsumableInfo _lastInfo;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe(EVENT_CANCEL_AIMING, CancelAiming),
                CommandsStreams.Main.Subscribe<bool>(EVENT_SET_FIRE_INPUT_ACTIVE, OnEventSetFireInputActive),
                CommandsStreams.Main.Subscribe<bool>("Aim.changeStateSniperAim", OnChangeSniperAim),
                CommandsStreams.Main.Subscribe<ConsumableInfo>("ConsumableItemView.EventClick", OnEventClick),
                CommandsStreams.Main.Subscribe<AmmoCountData>("Connector.ammoCountChanged", OnAmmoCountChanged)
            };
        }

        private void OnAmmoCountChanged(AmmoCountData data)
        {
            if (data.WeaponIndex == 1 && data.Ammo == 0)
            {
                MovementStickController.SetVisible(true);
            }
        }

        private void OnEventClick(ConsumableInfo info)
        {
            _lastInfo = info;
        }

        private void OnEventSetFireInputActive(bool value)
        {
            if(_fireInput != null)
            {
                _fireInput.SetActive(value);
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void CancelAiming()
        {
            // Order: notify the server with CancelGrenadeAimingData under message id 1081, hide
            // the player's psi aiming cone, then broadcast GrenadeAiming.Disable so
            // HudCanvasController resets its button state.
            CommandsStreams.Main.OnNext<short, BaseData>("Connector.sendMessage", 1081, CancelGrenadeAimingData.Create());
            Utils.GetComponentAlways<PsiAimingConeController>(Unit.GetPlayerUnit().gameObject).HideCurrentAimingCone();
            CommandsStreams.Main.OnNext("GrenadeAiming.Disable");
            // In sniper aim, cancelling also requests a weapon change.
            if (_isSniperAim)
            {
                CommandsStreams.Main.OnNext("PlayerController.ChangeWeapon");
            }
        }
        
        private void OnChangeSniperAim(bool aim)
        {
            _isSniperAim = aim;
        }
        
        public void OnFireClick()
        {
            // Both the press and the release are published in the same call, using weapon index 1
            // while sniper aiming and 0 otherwise.
            if (_isSniperAim)
            {
                CommandsStreams.Main.OnNext("PlayerController.fire", true, 1);
                CommandsStreams.Main.OnNext("PlayerController.fire", false, 1);
            }
            else
            {
                CommandsStreams.Main.OnNext("PlayerController.fire", true, 0);
                CommandsStreams.Main.OnNext("PlayerController.fire", false, 0);
            }
        }
    }
}
