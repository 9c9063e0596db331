 
/*
 * Production HUD states; Unknown is -1 and Default is 0.
 */
namespace UI.Screens.WeaponProduction.ProductionHud
{
	public enum ProductionHudState
	{
		Unknown = -1,
		Default,
		HasNewProduction,
		ProductionAmmo,
		ProductionWeapon,
		HasUnreceivedArmorOrWeapon
	}
}
