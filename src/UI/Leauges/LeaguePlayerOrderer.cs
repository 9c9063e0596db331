/*
 * Sorts league items by rating from highest to lowest, and breaks ties by putting the higher uid
 * first, so equal ratings always come out in the same order.
 */
using System.Collections.Generic;
using System.Linq;

namespace UI.Leauges
{
   
    public static class LeaguePlayerOrderer
    {
        public static IEnumerable<T> Order<T>(this IEnumerable<T> leagueItems) where T : IOrderableLeagueItem
        {
            return leagueItems.OrderByDescending(i => i.Rating).ThenByDescending(i => i.Uid);
        }
    }
}
