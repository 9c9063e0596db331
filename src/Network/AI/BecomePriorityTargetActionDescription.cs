/*
 * Component exposing a serialized BecomePriorityTargetAction; GetAction returns that same instance
 * each call, not a copy.
 */
using UnityEngine;

namespace Network.AI
{
	[AddComponentMenu("AI/Become Priority Target Action")]
	public class BecomePriorityTargetActionDescription : ActionDescription
	{
		public BecomePriorityTargetAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
