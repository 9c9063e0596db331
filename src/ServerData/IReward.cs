/*
 * Describes one reward: bonuses, an item, money type, premium and guard bonuses, count and a
 * special flag.
 */
using System.Collections.Generic;

namespace ServerData
{
    public interface IReward
    {
        bool Special { get; }
        List<Bonus> Bonus { get; }
        Item Item { get; }
        MoneyType Money { get; }
        Bonus.Premium Premium { get; }
        Bonus.Guard Guard { get; }
        int Count { get; }
    }
}
