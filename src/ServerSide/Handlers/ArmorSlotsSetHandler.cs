/*
 * Puts a generated slot item into an armor slot and removes the paired slot that conflicts with
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;

namespace ServerSide.Handlers
{
	public class ArmorSlotsSetHandler : BaseHandler
	{
		public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
		{
			var antiConflictMap = new Dictionary<int, int>
			{
				{2, 3},
				{3, 2},
				{5, 6},
				{6, 5}
			};
			var armorSlotsSetCommand = command as ArmorSlotsSetCommand;
			if (armorSlotsSetCommand == null)
			{
				return false;
			}
			var userInfo = UserInfo.GetUserInfo();
			var armor = userInfo.Armors.Find(item => item.Id == armorSlotsSetCommand.ItemId);
			// SlotId is 1-based for GeneratedSlotItems but is used unchanged as the
			// InsertedSlotItems key. A SlotId past the end of the list stores the default value.
			var slotItem = armor.GeneratedSlotItems.ElementAtOrDefault(armorSlotsSetCommand.SlotId - 1);
			armor.InsertedSlotItems[armorSlotsSetCommand.SlotId] = slotItem;
			// Example: SlotId 5 stores GeneratedSlotItems[4] under key 5, then removes key 6.
			if (antiConflictMap.ContainsKey(armorSlotsSetCommand.SlotId))
			{
				var confictSlotIdx = antiConflictMap[armorSlotsSetCommand.SlotId];
				armor.InsertedSlotItems.Remove(confictSlotIdx);
			}
			return true;
		}
	}
}
