/*
 * Taunt action: stands the bot up and sets the "Victory" animator flag for a random time, then
 * clears the flag when the action ends. A component wrapper supplies it.
 */
using System;
using UnityEngine;

namespace Network.AI
{
	[Serializable]
	public class TauntAction : ActionBase
	{
		public float DurationMin;
		public float DurationMax;

		public override bool IsAvailable(Bot bot)
		{
			// Also needs the bot to be able to stand, because BeginInvoke calls Up.
			return base.IsAvailable(bot) && bot.CanStand;
		}

		public override float BeginInvoke(Bot bot)
		{
			bot.Up();
			bot.CurrentUnit.SetAnimatorBool("Victory", true);

			// The returned value is the action's duration, chosen between DurationMin and
			// DurationMax.
			var time = UnityEngine.Random.RandomRange(DurationMin, DurationMax);
			return time;
		}

		public override void LastInvoke(Bot bot)
		{
			bot.CurrentUnit.SetAnimatorBool("Victory", false);
		}
	}

	[AddComponentMenu("AI/Taunt Action")]
	public class TauntActionDescription : ActionDescription
	{
		public TauntAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
