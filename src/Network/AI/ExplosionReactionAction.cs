/*
 * Zero-duration action that triggers the bot's explosion reaction on each Invoke.
 */
using System;

namespace Network.AI
{
	[Serializable]
	public class ExplosionReactionAction : ActionBase
	{
		public override float BeginInvoke(Bot bot)
		{
			return 0f;
		}

		public override void Invoke(Bot bot)
		{
			bot.ExplosionReaction();
		}
	}
}
