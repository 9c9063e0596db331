/*
 * Bonus-log entry for a technology, resolved from storage by the "technology" id, with a flag
 * saying whether it arrives already studied. Two entries count as the same only when both
 * technologies resolved and have equal ids. Uniting such a pair changes nothing, so a duplicate
 * technology collapses into the first entry.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    public class BonusTechnologyInfo : BonusLogItem
    {
        public BonusTechnologyInfo(Dictionary<string, object> dict, ServerData.Storage storage, float modificator = 1)
            : base(TypeE.Technology)
        {
            // A missing id gives -1, which is passed to GetValueAlways.
            var technologyId = JsonUtils.JsonGetIntAlways("technology", dict, -1);
            Technology = storage.Technologys.GetValueAlways(technologyId);
            Studied = JsonUtils.JsonGetBool("studied", dict, false);
        }

        public ServerData.Technology Technology { get; private set; }

        public bool Studied { get; private set; }

        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            var oth = bonusLogItem as BonusTechnologyInfo;
            // A null technology on either side means no match, so unresolved entries never merge.
            return (oth != null) && (Technology != null) && (oth.Technology != null) && (Technology.Id == oth.Technology.Id);
        }

        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            // Returning true on a match tells the merging caller to drop the duplicate. This
            // entry, including its Studied flag, is left unchanged.
            return IsSame(bonusLogItem);
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            var comparable = bonusLogItem as BonusTechnologyInfo;
            if (comparable != null)
            {
                return Technology.CompareTo(comparable.Technology);
            }

            return -1;
        }
    }
}
