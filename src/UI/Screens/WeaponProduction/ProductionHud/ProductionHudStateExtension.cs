/*
 * Only the ammo and weapon production states count as in production; every other state returns
 * false.
 */
namespace UI.Screens.WeaponProduction.ProductionHud
{
	public static class ProductionHudStateExtension
	{
		public static bool IsInProduction(this ProductionHudState state)
		{
			return state == ProductionHudState.ProductionAmmo || state == ProductionHudState.ProductionWeapon;
		}
	}
}
