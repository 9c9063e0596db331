/*
 * Converts a bot rank string to BotRank by exact, case-sensitive match, and any other value,
 * including null, gives BotRank.None.
 */
using UnityEngine;

namespace ServerData
{
    public class BotRankConstructor
    {
        public static BotRank Create(string value)
        {
            switch (value)
            {
                case "common": return BotRank.common;
                case "miniBoss": return BotRank.miniBoss;
                case "boss": return BotRank.boss;
                case "elite": return BotRank.elite;
                default: return BotRank.None;
            }
        } 
    }
}
