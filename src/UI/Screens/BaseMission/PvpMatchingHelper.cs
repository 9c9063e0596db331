/*
 * Holds the PvP fight that matches the user's rating for a given PvP size, plus the invite it was
 * created for. The constructor reads the current size from storage and calls Update, which can be
 * called again later to recompute PvpFight.
 */
using ServerData;
using ServerSide;

namespace UI.Screens.BaseMission
{
    public class PvpMatchingHelper
    {
        public readonly IInviteInfo InviteInfo;
        public readonly bool CreateGroup;
        public PvpFight PvpFight;

        public PvpMatchingHelper(IInviteInfo inviteInfo)
        {
            InviteInfo = inviteInfo;
            // CreateGroup is true exactly when no invite was given.
            CreateGroup = inviteInfo == null;
            var storage = Storage.GetStorage();
            PvpSizes currentPvpSize = storage.PvpSchedule.GetCurrentPvpSize();
            Update(currentPvpSize);
        }

        public void Update(PvpSizes currentPvpSize)
        {
            UserInfo userInfo = UserInfo.GetUserInfo();
            var userRating = userInfo.Rating.CurrentValue;
            PvpFight = currentPvpSize.GetPvpFight(userRating);
        }
    }
}
