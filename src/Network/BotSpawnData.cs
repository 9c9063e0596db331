/*
 * Sends a bot's id with its current and full health, taken from the bot at call time. Health
 * values go out as packed unsigned integers.
 */
using GamePlay.Sync;
using Network.AI;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class BotSpawnData : BaseData
    {
        public const short MsgType = 1102;

        public BotSpawnData() { }

        public override string EventName
        {
            get
            {
                return "Connector.EventChangeFightProgress";
            }
        }

        public string Id { get; set; }
        public int Health { get; set; }
        public int FullHealth { get; set; }

        /// <summary>
        /// Health is a snapshot, so a later change on the bot needs a new message.
        /// </summary>
        public static BotSpawnData Create(Bot bot)
        {
            var instance = DataFactory.Create<BotSpawnData>();
            instance.Id = bot.Id;
            instance.Health =  bot.Health;
            instance.FullHealth = bot.FullHealth;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Id = reader.ReadString();
            // Health is cast through uint in both directions, so a negative value such as -5 still
            // comes back as -5.
            Health = (int)reader.ReadPackedUInt32();
            FullHealth = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Id);
            writer.WritePackedUInt32((uint)Health);
            writer.WritePackedUInt32((uint)FullHealth);
        }
    }
}
