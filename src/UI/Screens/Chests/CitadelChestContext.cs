/*
 * Plain data holder for citadel chest parameters, carried by ChestScreenContext as its optional
 * CitadelContext.
 */
using ServerSide.UserInfoComponents.Store;

namespace UI.Screens.Chests
{
    public class CitadelChestContext
    {
        public ChestScreen.CitadelState CitadelState;
        public int Count;
        public int MoneyCount;
        public int MoneyCode;
        public int BlockedWave;
        public float Discount;
        public UserStoreItem StoreItem;
        public int StoreId;
    }
}
