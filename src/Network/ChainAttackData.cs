/*
 * Reports a chain attack as the owner's id followed by the ids of every player it reached.
 */
using Network.Client;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Network
{
    public class ChainAttackData : BaseData
    {
        public const short MsgType = 1093;

        public ChainAttackData()
        {
            PlayerIds = new List<string>();
        }

        public override string EventName
        {
            get
            {
                return "Connector.EventChainAttack";
            }
        }

        public List<string> PlayerIds { get; private set; }

        public string OwnerId { get; private set; }

        /// <summary>
        /// Copies only the ids from the players. An empty list sends a count of 0.
        /// </summary>
        public static ChainAttackData Create(Player owner, List<Player> players)
        {
            var result = DataFactory.Create<ChainAttackData>();
            result.OwnerId = owner.Id;
            result.PlayerIds.Clear();

            foreach (var player in players)
            {
                result.PlayerIds.Add(player.Id);
            }

            return result;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(OwnerId);
            // The count is a four-byte int written before the ids, so Deserialize knows how many
            // strings to read.
            writer.Write(PlayerIds.Count);

            foreach (string botId in PlayerIds)
            {
                writer.Write(botId);
            }
        }

        public override void Deserialize(NetworkReader reader)
        {
            OwnerId = reader.ReadString();
            // Clearing first keeps ids from an earlier message out of a reused instance.
            PlayerIds.Clear();

            int botCount = reader.ReadInt32();

            for (int i = 0; i < botCount; i++)
            {
                PlayerIds.Add(reader.ReadString());
            }
        }
    }
}
