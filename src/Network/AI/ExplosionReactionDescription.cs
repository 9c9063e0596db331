/*
 * Unity component that holds an ExplosionReactionAction set in the inspector and returns that same
 * instance from GetAction.
 */
using UnityEngine;

namespace Network.AI
{
	[AddComponentMenu("AI/Explosion Reaction")]
	public class ExplosionReactionDescription : ActionDescription
	{
		public ExplosionReactionAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
