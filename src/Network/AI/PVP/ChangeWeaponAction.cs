/*
 * Switches a bot's weapon when the weapon of kind WeaponType is not the one in hand. BeginInvoke
 * calls ChangeWeaponImpl and returns zero, so the action ends at once.
 */
using Newtonsoft.Json;
using ServerData;
using UnityEngine;

namespace Network.AI.PVP
{
	[System.Serializable]
	public class ChangeWeaponAction : ActionBase
	{
		public WeaponKinds WeaponType;

		public override bool IsAvailable(Bot bot)
		{
			Weapon weapon = bot.Weapons.Find(delegate(Weapon item)
			{
				return item.Type == WeaponType;
			});
			return base.IsAvailable(bot) && weapon != bot.Weapon;
		}

		public override float BeginInvoke(Bot bot)
		{
			bot.ChangeWeaponImpl();
			return 0f;
		}
	}

	[AddComponentMenu("AI/Pvp/Change Weapon Action")]
	public class ChangeWeaponActionDescription : ActionDescription
	{
		public ChangeWeaponAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
