/*
 * Finds the user's chest for the active chest event. It looks up the storage event by the active
 * event id, finds a storage chest whose event behaviour points to it, and returns the user's chest
 * with that id. It returns null when there is no active event, no matching chest, or the user does
 * not have that chest.
 */
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI.Screens.SpecialOffers
{
    public static class ChestEventUtils
    {
        public static ChestInfo GetActiveEventChestInfo()
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            var @event = userInfo.Events.ActiveChestEvent;
            if (@event != null)
            {
                Storage storage = Storage.GetStorage();
                Events storageEvent = storage.Events[@event.Id];
                // FirstOrDefault over the dictionary yields a default pair whose Value is null
                // when nothing matches.
                ServerData.Chests storageChest = storage.Chests.FirstOrDefault(chest =>
                    chest.Value.BehaviourIsEvent() && chest.Value.BehaviourAsEvent().EventId.Id == storageEvent.Id).Value;
                return storageChest == null ? null : userInfo.Chests.Chests.Find(info => info.Id == storageChest.Id);
            }
            return null;
        }
    }
}
