/*
 * Bonus log entry for a helicopter reward, built from the helicopterId field, with 0 when absent.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;

namespace ServerSide.Responces
{
    public class BonusHelicopterInfo : BonusLogItem
    {
        public int HelicopterId { get; private set; }
        
        public BonusHelicopterInfo(Dictionary<string, object> dict, ServerData.Storage storage, float modificator) : base(TypeE.Helicopter)
        {
            HelicopterId = JsonUtils.JsonTryGet ("helicopterId", dict, 0);
        }

        /// <summary>
        /// Equal only to another helicopter entry with the same id.
        /// </summary>
        public override bool IsSame(BonusLogItem bonusLogItem)
        {
            if(bonusLogItem is BonusHelicopterInfo && (bonusLogItem as BonusHelicopterInfo).HelicopterId == HelicopterId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helicopter entries never merge, and CompareTo treats all of them as equal in ordering.
        /// </summary>
        public override bool TryUnite(BonusLogItem bonusLogItem)
        {
            return false;
        }

        public override int CompareTo(BonusLogItem bonusLogItem)
        {
            return 0;
        }
    }
}
