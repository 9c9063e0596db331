/*
 * Holds the connection details from a fight-matching event: the fight id, an auth key, the fight
 * server's client host and port, and a game mode derived from the fight type string. Create reads
 * them from the event dictionary, taking host and port from its nested "server" dictionary.
 */
namespace ServerSide.Responces
{
    using System.Collections.Generic;

    using Assets.Scripts.Common;

    public class FightMatchingInfo
    {
        /// <summary>
        /// These fields are internal, so only code in the same assembly can read them.
        /// </summary>
        internal string FightId;

        internal string AuthKey;

        internal string Host;

        internal int Port;

        internal GameMode Mode;

        public FightMatchingInfo()
        {
        }

        public static FightMatchingInfo Create(Dictionary<string, object> evDict)
        {
            var info = new FightMatchingInfo();
            info.AuthKey = JsonUtils.JsonGetString("authKey", evDict);
            info.FightId = JsonUtils.JsonGetString("fightId", evDict);
            info.Mode = GetGameMode(JsonUtils.JsonGetString("fightType", evDict));
            var server = JsonUtils.JsonGetDict("server", evDict);
            info.Port = JsonUtils.JsonGetInt("client_port", server);
            info.Host = JsonUtils.JsonGetString("client_host", server);
            return info;
        }

        /// <summary>
        /// "pvp" maps to PVP and "terror" to COOP. Any other value, including null, maps to None.
        /// </summary>
        public static GameMode GetGameMode(string type)
        {
            switch (type)
            {
                case "pvp":
                    {
                        return GameMode.PVP;
                    }

                case "terror":
                    {
                        return GameMode.COOP;
                    }

                default:
                    {
                        return GameMode.None;
                    }
            }
        }
    }
}
