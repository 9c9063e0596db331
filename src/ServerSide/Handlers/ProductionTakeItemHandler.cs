/*
 * Handles only the UI side of taking an item. It looks the item up in storage and, when ShowPopUp
 * is set, opens NewQuestItemPopup with the item as context. User data and callbacks are left
 * untouched, and the result is true only when storage exists and holds the item.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Commands;

namespace ServerSide.Handlers
{
    public class ProductionTakeItemHandler : BaseHandler
    {
        public override bool Handle(CommandBase command, HashSet<string> updateKeys = null)
        {
            if (!(command is ProductionTakeItemCommand productionTakeItemCommand))
                return false;

            Storage storage = Storage.GetStorage();

            if (storage != null && storage.Items.TryGetValue(productionTakeItemCommand.ItemId, out Item item))
            {
                if (productionTakeItemCommand.ShowPopUp)
                {
                    UIManager.OpenScreen(ScreenType.NewQuestItemPopup, Utils.WrapToContext(item), true);
                }
                    
                return true;
            }
            
            return false;
        }
    }
}
