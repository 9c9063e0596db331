/*
 * Base for handlers that apply a command's effects to user info. Subclasses gate each kind of
 * change with ShouldUpdate. The two GiveBonusIfNeeded overloads turn updateKeys into a set of
 * allowed bonus types, then grant only the entries that match.
 */
using System.Collections.Generic;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerData;

namespace ServerSide.Handlers
{
	public abstract class BaseHandler
	{
		public abstract bool Handle(CommandBase command, HashSet<string> updateKeys = null);

		protected bool ShouldUpdate(string userInfoKey, HashSet<string> updateKeys)
		{
			// A null updateKeys allows every key; an empty set allows none.
			return updateKeys == null || updateKeys.Contains(userInfoKey);
		}

		protected void GiveBonusIfNeeded(UserInfo userInfo, BonusLogInfo bonusLog, HashSet<string> updateKeys)
		{
			// Maps "money", "items" and "skills" to log item types. With updateKeys {"money"},
			// only the log's Money entries are granted.
			var types = new HashSet<BonusLogItem.TypeE>();

			if (ShouldUpdate("money", updateKeys))
			{
				types.Add(BonusLogItem.TypeE.Money);
			}
			if (ShouldUpdate("items", updateKeys))
			{
				types.Add(BonusLogItem.TypeE.Item);
			}
			if (ShouldUpdate("skills", updateKeys))
			{
				types.Add(BonusLogItem.TypeE.Skill);
			}

			// Entries are granted in list order, with one GiveBonus call each.
			foreach (var item in bonusLog.Items)
			{
				if (types.Contains(item.Type))
				{
					userInfo.GiveBonus(item);
				}
			}
		}

		protected void GiveBonusIfNeeded(UserInfo userInfo, List<Bonus> bonuses, HashSet<string> updateKeys)
		{
			// Bonus elements are always granted, whatever updateKeys holds. Every other element
			// type needs its own key, so an empty set grants only Bonus elements.
			var types = new HashSet<Bonus.BonusElementsE>
			{
				Bonus.BonusElementsE.Bonus
			};

			if (ShouldUpdate("money", updateKeys))
			{
				types.Add(Bonus.BonusElementsE.Money);
			}
			if (ShouldUpdate("skills", updateKeys))
			{
				types.Add(Bonus.BonusElementsE.Skill);
			}
			if (ShouldUpdate("items", updateKeys))
			{
				types.Add(Bonus.BonusElementsE.Item);
			}
            if (ShouldUpdate("technology", updateKeys))
            {
                types.Add(Bonus.BonusElementsE.Technology);
            }
	        if (ShouldUpdate("drones", updateKeys))
	        {
		        types.Add(Bonus.BonusElementsE.Drone);
	        }
			if (ShouldUpdate("buildings", updateKeys))
			{
				types.Add(Bonus.BonusElementsE.Building);
			}
			if (ShouldUpdate("tasks", updateKeys))
			{
				types.Add(Bonus.BonusElementsE.Task);
			}
	        if (ShouldUpdate("avatar", updateKeys))
	        {
		        types.Add(Bonus.BonusElementsE.Avatar);
	        }
	        if (ShouldUpdate("helicopter", updateKeys))
	        {
		        types.Add(Bonus.BonusElementsE.HelicopterBonus);
	        }
			foreach (var item in bonuses)
			{
				if (types.Contains(item.BonusElementsType))
				{
					userInfo.GiveBonus(item, false);
				}
			}
		}
	}
}
