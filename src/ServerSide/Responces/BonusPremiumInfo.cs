/*
 * Premium bonus log entry holding a duration read from the duration key, or 0 if the key is
 * absent. Two entries match, unite and sort by that duration alone.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace ServerSide.Responces
{
  public class BonusPremiumInfo : BonusLogItem
  {
    public int Duration { get; private set; }

    public BonusPremiumInfo( Dictionary<string, object> dict, Storage storage )
      : base(TypeE.Premium)
    {
      Duration = Mathf.FloorToInt(JsonUtils.JsonTryGet<int>("duration", dict, 0));
    }

    public override bool IsSame( BonusLogItem bonusLogItem )
    {
      var bonus = bonusLogItem as BonusPremiumInfo;
      return bonus != null && Duration.Equals( bonus.Duration );
    }

    public override bool TryUnite( BonusLogItem bonusLogItem )
    {
      // Uniting changes nothing; it only reports whether the other entry has the same duration.
      return IsSame(bonusLogItem);
    }

    public override int CompareTo( BonusLogItem bonusLogItem )
    {
      var bonus = bonusLogItem as BonusPremiumInfo;
      // Any entry of another type sorts as greater than this one.
      return bonus != null ? Duration.CompareTo( bonus.Duration ) : -1;
    }
  }
}
