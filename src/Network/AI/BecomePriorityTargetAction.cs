/*
 * Action that marks the acting bot as a priority target when invoked.
 */
using System;

namespace Network.AI
{
	[Serializable]
	public class BecomePriorityTargetAction : ActionBase
	{
		public override void Invoke(Bot bot)
		{
			bot.IsPriorityTarget = true;
		}
	}
}
