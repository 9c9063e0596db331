/*
 * Shows the aiming view on the current weapon only, and only while aiming is on.
 */
namespace GamePlay.Aiming
{
    public class AimingConeController
    {
        private bool _isAiming;
        private readonly Unit _unit;

        public AimingConeController(Unit unit)
        {
            _unit = unit;
        }

        public void SetAimingConeState(bool state)
        {
            _isAiming = state;
            UpdateAimingView();
        }

        /// <summary>
        /// Can be called again after a weapon switch; every weapon except the current index
        /// receives false.
        /// </summary>
        public void UpdateAimingView()
        {
            var weapons = _unit.Weapons;
            for (var i = 0; i < weapons.Count; i++)
            {
                weapons[i].SetAiming(_unit, _isAiming && i == _unit.CurrentWeaponIndex);
            }
        }
    }
}
