/*
 * Unity component that holds an EnableDamageBonusAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
	[AddComponentMenu("AI/Enable Damage Bonus Action")]
	public class EnableDamageBonusActionDescription : ActionDescription
	{
		public EnableDamageBonusAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
