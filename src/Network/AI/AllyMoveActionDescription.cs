/*
 * Component exposing an inspector-set AllyMoveAction; GetAction returns that same instance every
 * call.
 */
using UnityEngine;

namespace Network.AI
{
	[AddComponentMenu("AI/Ally Move Action")]
	public class AllyMoveActionDescription : ActionDescription
	{
		public AllyMoveAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
