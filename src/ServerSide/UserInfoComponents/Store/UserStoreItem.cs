/*
 * Pairs a storage store item with the slot it sits in and a reactive bought flag; the item id must
 * exist in storage.StoreItems, which StoreController checks first.
 */
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents.Store
{
    public class UserStoreItem
    {
        public UserStoreItem(ServerData.Storage storage, int itemId, int slotId, bool isBought)
        {
            Items = storage.StoreItems[itemId];
            IsBought = new UnityBehavior<bool>(isBought);
            SlotId = slotId;
        }

        public ServerData.StoreItems Items { get; private set; }

        public int SlotId { get; private set; }

        public UnityBehavior<bool> IsBought { get; private set; }
    }
}
