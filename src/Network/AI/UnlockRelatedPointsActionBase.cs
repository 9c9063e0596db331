/*
 * Action that unlocks every map point related to the bot's current point. It is offered only when
 * at least one of those points is locked.
 */
using System;
using UnityEngine;

namespace Network.AI
{
	/// <summary>
	/// Действие на разблокировку смежных точек.
	/// </summary>
	[Serializable]
	public class UnlockRelatedPointsAction : ActionBase
	{
		public override bool IsAvailable(Bot bot)
		{
			var point = bot.CurrentSlot != null ? bot.CurrentSlot.Point : null;
			// Without a current slot or point the action is unavailable.
			var result = point != null && point.Related.Find(item => item.Locked) != null;
			return result && base.IsAvailable(bot);
		}

		public override float BeginInvoke(Bot bot)
		{
			var point = bot.CurrentSlot != null ? bot.CurrentSlot.Point : null;

			if (point != null)
			{
				for (int i = 0; i < point.Related.Count; i++)
				{
					var related = point.Related[i];

					if (related != null)
					{
						// Every non-null related point is unlocked, including points that were
						// already unlocked.
						related.SetLockState(false);
					}
				}
			}

			// Zero duration: all the work happens here.
			return 0f;
		}
	}

	[AddComponentMenu("AI/Unlock Related Points Action")]
	public class UnlockRelatedPointsActionDescription : ActionDescription
	{
		public UnlockRelatedPointsAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
