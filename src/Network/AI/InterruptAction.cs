/*
 * Defines an action that is never picked on its own, since IsAvailable always returns false. When
 * started, it fires the Interrupt animator trigger and lasts Duration seconds.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Network.AI
{
	[System.Serializable]
	public class InterruptAction : ActionBase
	{
		public float Duration;

		public BlackboardCondition Condition;

		public override bool IsAvailable(Bot bot)
		{
			return false;
		}

		public override float BeginInvoke(Bot bot)
		{
			bot.CurrentUnit.SetAnimatorTrigger("Interrupt");
			return Duration;
		}
	}

	[AddComponentMenu("AI/Interrupt Action")]
	public class InterruptActionDescription : ActionDescription
	{
		public InterruptAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
