/*
 * Turns the consumable button into a psi-power button: Count is the psi charge reported by the
 * server rather than an item count, and the charge is shown through the animator's ChargeState
 * integer. Activation finds the psi item for the current charge and builds a use request according
 * to its property type: a targeted unit for Ball, the screen-centre aim point for Whirlpool, and
 * no target otherwise. It sends that request and then resets the charge display. Holding fire for
 * weapon index 1 locks activation, and while a psi ray runs the display shows zero.
 */
using Network;
using Network.Client.PsiPower;
using ServerData;
using UnityEngine;

namespace GamePlay.BattleHUD
{
    /// <summary>
    /// Наследник ConsumableButton для показа в интерфейсе кнопки псионических умений.
    /// </summary>
    public class PsiPowerButton : ConsumableButton
    {
        /// <summary>
        /// Fire-button events for this weapon index lock and unlock activation.
        /// </summary>
        private const int PSI_WEAPON_INDEX = 1;
        private const string CHARGE_STATE = "ChargeState";
        private const short USE_CONSUMABLE_MESSAGE = 1088;

        private int _psiPower;

        protected override int Count { get { return _psiPower; } }

        protected override void Awake()
        {
            base.Awake();
            _subscription.Add(CommandsStreams.Main.Subscribe<PsiPowerData>("Connector.psiPowerChanged", OnPsiPowerChanged));
            _subscription.Add(CommandsStreams.Main.Subscribe("PsiRayController.ClientStartRay", OnStartRay));
            _subscription.Add(CommandsStreams.Main.Subscribe("PsiRayController.ClientStopRay", OnStopRay));
            _subscription.Add(CommandsStreams.Main.Subscribe<bool, int>("PlayerController.fireButtonLocal", OnFireButton));
        }

        private void OnFireButton(bool pressed, int weaponIndex)
        {
            if (weaponIndex == PSI_WEAPON_INDEX)
            {
                _isLocked = pressed;
            }
        }

        /// <summary>
        /// While a ray is running the charge display shows 0, and it returns to the real charge
        /// when the ray stops.
        /// </summary>
        private void OnStopRay()
        {
            UpdateCountLabel(_psiPower);
        }

        private void OnStartRay()
        {
            UpdateCountLabel(0);
        }

        /// <summary>
        /// The incoming count is overwritten with the psi charge before the base class handles the
        /// event, so the button reflects charge rather than item count.
        /// </summary>
        public override void OnConsumableChanged(ConsumableData data)
        {
            if (data.Type != Type) return;

            data.Count = _psiPower;
            base.OnConsumableChanged(data);
            UpdateCountLabel(_psiPower);
        }

        /// <summary>
        /// Psi aiming shows both the whirlpool ground helper and the aiming cone on the unit.
        /// </summary>
        protected override void ShowGrenadeAiming(Unit unit)
        {
            ResetHelper(unit);
            ShowAimingCone(unit);
        }

        protected override void CancelAiming(Unit unit)
        {
        }

        private void ShowAimingCone(Unit unit)
        {
            // The cone is shown only on the local player's unit.
            if (!unit.IsPlayer)
            {
                return;
            }

            var storage = Storage.GetStorage();
            var item = PsiPowerHelper.GetItem(storage, _psiPower);

            var aimingCone = Assets.Scripts.Common.Utils.GetComponentAlways<PsiAimingConeController>(unit.gameObject);
            aimingCone.ShowAimingCone(unit, item);
        }

        /// <summary>
        /// Only Whirlpool psi items show the grenade-style ground aiming; a charge of 0 or a
        /// non-psi item shows nothing.
        /// </summary>
        private void ResetHelper(Unit unit)
        {
            if (_psiPower <= 0)
            {
                return;
            }

            var storage = Storage.GetStorage();
            var item = PsiPowerHelper.GetItem(storage, _psiPower);
            var psi = item?.TypeAsPsi();
            if (psi == null)
            {
                return;
            }

            if (psi.PropertiesIsWhirlpool())
            {
                CommandsStreams.Main.OnNext("GrenadeAiming.ShowGrenadeAiming", item.Id, GrenadeAimingMode);
            }
        }

        /// <summary>
        /// Ignores updates for other players. The new charge is stored even when a special effect
        /// is active, but then the label and the aiming are left unchanged.
        /// </summary>
        private void OnPsiPowerChanged(PsiPowerData data)
        {
            var unit = Unit.GetPlayerUnit();
            if (unit.Id != data.PlayerId)
            {
                return;
            }

            var oldPsiPower = _psiPower;
            _psiPower = data.PsiPower;
            if (unit.IsSpecialEffectActive)
            {
                // Показывается уже другое ослабляющее действие (слабость).
                return;
            }

            // When an active button's charge changes, the helper is refreshed, and the consumable
            // is replaced only while charge remains.
            if (_isActive && _psiPower != oldPsiPower)
            {
                ResetHelper(unit);
                if (_psiPower > 0)
                {
                    ReplaceConsumable(unit);
                }
            }

            UpdateCountLabel(_psiPower);
        }

        protected override void UpdateCountLabel()
        {
            UpdateCountLabel(Count);
        }

        private void UpdateCountLabel(int count)
        {
            GetAnimator().SetInteger(CHARGE_STATE, count);
        }

        protected override void ActivateConsumable()
        {
            // Nothing is sent with no charge, for a non-psi type, or while fire for the psi weapon
            // is held.
            if (Count == 0 || Type != ConsumableType.PsiPower)
            {
                return;
            }

            if (_isLocked)
            {
                return;
            }

            BaseData ms;
            var storage = Storage.GetStorage();
            var item = PsiPowerHelper.GetItem(storage, _psiPower);
            var psiType = item.TypeAsPsi().PsiPropertiesType;
            var myUnit = Unit.GetPlayerUnit();

            switch (psiType)
            {
                case ServerData.Item.Psi.PsiPropertiesE.Ball:
                    // A Ball needs a targeted unit, and the request carries that unit's aim point
                    // and id; with no target the activation is cancelled.
                    var target = GamePlay.Aiming.PlayerAimingManager.GetTarget() as Unit;
                    if (target == null)
                    {
                        return;
                    }
                    ms = UseConsumableData.Create(item.Id, Type, target.GetTarget().position, target.Id);
                    break;
                case ServerData.Item.Psi.PsiPropertiesE.Whirlpool:
                    // A Whirlpool aims at the point under the screen centre.
                    var mousePos = 0.5f * new Vector2(Screen.width, Screen.height);
                    ms = UseConsumableData.Create(item.Id, Type, GetTarget(mousePos));
                    break;
                default:
                    ms = UseConsumableData.Create(item.Id, Type);
                    break;
            }

            // Sends the use request first, then announces the use with the consumable type and the
            // player's unit id.
            CommandsStreams.Main.OnNext("Connector.sendMessage", USE_CONSUMABLE_MESSAGE, ms);
            CommandsStreams.Main.OnNext(EVENT_USE_CONSUMABLE, Type, Unit.GetPlayerUnit().Id);

            // При оттсрелевании псионического умения сбрасывается ui.
            GetAnimator().SetInteger(CHARGE_STATE, 0);

            if (myUnit.IsPlayer)
            {
                // The fire controller receives the item and the charge, which is still the pre-use
                // value because nothing here lowers it.
                CommandsStreams.Main.OnNext("ClientFireController.PsiPrepareClient", item, Count);
            }
        }
    }
}
