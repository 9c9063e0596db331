/*
 * Exposes a dictionary of PvP sizes keyed by integer.
 */
using System.Collections.Generic;

namespace ServerData
{
    public interface IStorage
    {
        Dictionary<int, PvpSizes> PvpSizes { get; }
    }

}//namespace ServerData
