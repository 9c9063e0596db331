/*
 * Stand-up action: offered only when the bot can stand, with zero duration; Invoke makes the bot
 * stand up.
 */
using System;
using UnityEngine;

namespace Network.AI
{
	[Serializable]
	public class UpActionAction : ActionBase
	{
		public override bool IsAvailable(Bot bot)
		{
		  return base.IsAvailable(bot) && bot.CanStand;
		}

		public override float BeginInvoke(Bot bot)
		{
			return 0;
		}

		public override void Invoke(Bot bot)
		{
			bot.Up();
		}
	}

	[AddComponentMenu("AI/Up Action")]
	public class UpActionDescription : ActionDescription
	{
		public UpActionAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
