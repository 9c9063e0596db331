using System.Collections.Generic;
using ServerData;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    /// <summary>
    /// Slot ids are 1-based. Id n maps to Slots[n - 1], and id 0 or below means "no slot". An id
    /// past the list size throws.
    /// </summary>
    public class SetBaseSlotHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            if (!(command is SetBaseSlotCommand setBaseSlotCommand))
                return false;

            var userInfo = UserInfo.GetUserInfo();

            // Если в комманде указано, что надо отключить слот - выключаем его
            if (setBaseSlotCommand.UnsetSlotId > 0) {
                // Unset runs before set, so a command with the same id in both ends with the new
                // unit in that slot.
                int index = setBaseSlotCommand.UnsetSlotId - 1;
                userInfo.Base.Slots[index] = null;
            }
            
            // Если у коммандны есть слот, включаем соответсвующий юнит (если идеи указан был) 
            if (setBaseSlotCommand.SlotId > 0)
            {
                int index = setBaseSlotCommand.SlotId - 1;
                userInfo.Base.Slots[index] = new BaseSlot()
                {
                    UnitId = setBaseSlotCommand.UnitId,
                };
            }

            return true;
        }
    }
}
