using ServerSide;

namespace UI.Screens.Chests
{
    public static class ChestBankView
    {
        /// <summary>
        /// Opens the chest screen for the player's chest with this storage id; nothing opens when
        /// the player has no such chest.
        /// </summary>
        public static void OpenChestScreen(int chestId, bool viewMode, bool isEventChest)
        {
            var chest = UserInfo.GetUserInfo().Chests.Chests.Find(ch => ch.Chest.Id == chestId);
            if (chest == null)
            {
                return;
            }

            UIManager.OpenScreen(ScreenType.ChestScreen, new ChestScreenContext(viewMode, isEventChest, chest, false), true);
        }
    }
}
