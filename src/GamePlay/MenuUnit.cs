/*
 * Holds the string keys of two message-stream events, one for menu visibility and one for weapon
 * changes.
 */
namespace GamePlay
{
	public class MenuUnit
	{
		public const string EVENT_SET_VISIBLE = "MenuUnit.setVisible";
		public const string EVENT_CHANGE_WEAPON = "MenuUnit.changeWeapon";
	}
}
