/*
 * Bonus-log entry for a granted avatar, built from one server bonus dictionary by looking up the
 * avatar id in the storage's avatar collection. Avatar entries never merge with each other, and
 * among themselves they sort by the avatar's Order.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    using ServerData;

    public class BonusAvatarInfo : BonusLogItem
    {
        public BonusAvatarInfo(Dictionary<string, object> dict, Storage storage, float modificator = 1)
            : base(TypeE.Avatar)
        {
            // A missing "avatarId" gives -1, which is then used as the lookup key.
            var avatarId = JsonUtils.JsonGetIntAlways("avatarId", dict, -1);
            Avatar = storage.Avatars[avatarId];
        }

        public Avatars Avatar { get; private set; }

        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusAvatarInfo;
            return (oth != null) && Avatar.Id.Equals(oth.Avatar.Id);
        }

        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            // Each avatar grant stays a separate entry, so BonusLogInfo.TryCreateUnitedBonusLog
            // appends it instead of merging it.
            return false;
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusAvatarInfo;
            // Against any entry that is not an avatar, the result is -1.
            return (oth != null) ? Avatar.Order.CompareTo(oth.Avatar.Order) : -1;
        }
    }
}
