/*
 * Answers whether the user has knowledge-base entries worth a notification: storage entries whose
 * restrictions the user meets, minus those in the user's watched list, where unrestricted entries
 * always count as watched.
 */
using System.Linq;
using ServerSide;
using ServerSide.UserInfoComponents;

namespace UI.Screens.KnowledgeDatabase
{
    public class KnowledgeDatabaseNotificationManager
    {
        private readonly UserInfo _userInfo;

        public KnowledgeDatabaseNotificationManager()
        {
            _userInfo = UserInfo.GetUserInfo();
        }

        public bool HasNewItems()
        {
            var storageItems = ServerData.Storage.GetStorage().KnowledgeBases.Values;
            
            var unlockedItems = storageItems
                .Where(IsUnlocked)
                .Select(itemData => itemData.Id);

            var itemsWithNoConditions = storageItems
                .Where(HasNoRestrictions)
                .Select(itemData => itemData.Id);
            
            var watchedItems = _userInfo.KnowledgeBaseItems
                .Select(item => item.ID)
                .Union(itemsWithNoConditions);
            
            // Example: storage holds Id 1 unrestricted, Id 2 with met restrictions and Id 3 with
            // unmet ones, and nothing is watched. Unlocked {1, 2} minus watched {1} leaves {2}, so
            // the result is true.
            return unlockedItems
                .Except(watchedItems)
                .Any();
        }

        public bool IsUnlocked(ServerData.KnowledgeBase itemData)
        {
            return _userInfo.GetFailedCondition(itemData.Restrictions) == null;
        }

        public bool HasNoRestrictions(ServerData.KnowledgeBase itemData)
        {
            // Null and empty restriction lists both count as none.
            return itemData.Restrictions == null || !(itemData.Restrictions.Count > 0);
        }
    }
}
