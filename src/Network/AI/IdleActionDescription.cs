/*
 * Exposes a configured IdleAction as a component; GetAction returns that one instance.
 */
using UnityEngine;

namespace Network.AI
{
	[AddComponentMenu("AI/Idle Action")]
	public class IdleActionDescription : ActionDescription
	{
		public IdleAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
