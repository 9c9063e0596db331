/*
 * Abstract base for bonus log entries: each subclass fixes its TypeE through the constructor and
 * defines sameness, merging into another entry and ordering.
 */
using System;

namespace ServerSide.Responces
{
    public abstract class BonusLogItem : IComparable<BonusLogItem>
    {
        /// <summary>
        /// Explicit values keep each kind's number stable if members are reordered.
        /// </summary>
        public enum TypeE
        {
            Item=0,
            Skill=1,
            Money=2,
            Technology=3,
            Avatar=4,
            Helicopter=5,
            Premium=6,
        }
        
        public abstract bool    IsSame(BonusLogItem bonusLogItem);
        public abstract bool TryUnite(BonusLogItem bonusLogItem);
        public TypeE        Type { get; set; }
        /// <summary>
        /// Set for rewards the server marks as exclusive chest drops.
        /// </summary>
        public bool IsExclusive { get; set; }
        public abstract int CompareTo(BonusLogItem bonusLogItem);
        protected BonusLogItem(TypeE type)
        {
            Type = type;
        }
    }
}
