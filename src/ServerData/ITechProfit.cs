/*
 * Something with an id and a title that lists its restriction types.
 */
using System.Collections.Generic;

namespace ServerData
{
    public interface ITechProfit
    {
        int GetId();
        string GetTitle();
        List<RestrictionType> GetRestrictions();
    }
}
