/*
 * Carries the match setup sent when a game is accepted: the local player id, game id, scene name,
 * enemy display name and country, game mode and the full roster. The sending side builds it with
 * Create and fills the roster from live players through Player.Create. PlayerId is not set by
 * Create and is assigned separately through its public setter. Serialize and Deserialize must keep
 * the same field order, and each Player entry is written inline after a packed count, so changing
 * one side alone shifts every later field.
 */
using Assets.Scripts.Common;
using Network.Client;
using ServerData;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public class AcceptData : BaseData
    {
        public const short MsgType = 1002;

        public override short MessageType { get { return AcceptData.MsgType; } }

        public string PlayerId { get; set; }
       
        public string SceneName { get; private set; }

        public int GameId { get; private set; }

        public List<Player> Players { get; private set; }

        public string EnemyPlayerCountry { get; set; }

        public string EnemyPlayerName { get; set; }

        public GameMode GameMode { get; private set; }

        public AcceptData()
        {
            Players = new List<Player>();
        }

        /// <summary>
        /// Looks up the roster entry whose Id matches userId. An id that is not in the roster is
        /// also reported as a bot, so only a known human entry returns false.
        /// </summary>
        public bool IsBot(string userId)
        {
            var bot = Players.Find(player => player.Id.ToString() == userId);
            return bot == null || bot.IsBot;
        }

        /// <summary>
        /// Builds a new instance directly rather than through DataFactory and copies each property,
        /// with the roster passed through Players.Clone.
        /// </summary>
        public AcceptData Clone()
        {
            return new AcceptData
            {
                PlayerId = PlayerId,
                GameId = GameId,
                Players = Players.Clone(),
                SceneName = SceneName,
                EnemyPlayerCountry = EnemyPlayerCountry,
                EnemyPlayerName = EnemyPlayerName,
                GameMode = GameMode
            };
        }

        /// <summary>
        /// PlayerId is left unset here. The list passed in becomes Players by reference, so later
        /// changes the caller makes to that list show up in this message.
        /// </summary>
        public static AcceptData Create(string sceneName, int gameId, List<Player> players, string enemyPlayerCountry, string enemyPlayerName, GameMode gameMode)
        {
            var result = DataFactory.Create<AcceptData>();
            result.SceneName = sceneName;
            result.GameId = gameId;
            result.Players = players;
            result.EnemyPlayerCountry = enemyPlayerCountry;
            result.EnemyPlayerName = enemyPlayerName;
            result.GameMode = gameMode;

            return result;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            // GameId goes out as a packed uint and is cast back, so a negative id survives the
            // round trip: -1 is written as 4294967295 and read back as -1.
            GameId = (int)reader.ReadPackedUInt32();
            SceneName = reader.ReadString();
            EnemyPlayerCountry = reader.ReadString();
            EnemyPlayerName = reader.ReadString();
            // Game mode travels as one signed byte, so its values must fit in -128..127.
            GameMode = (GameMode)reader.ReadSByte();
            // The roster is cleared before reading so that a reused instance does not keep players
            // from an earlier message.
            Players.Clear(); 
            // The player count comes before the entries. Each entry is then read by the Player
            // constructor in the same order Player.Serialize writes it.
            uint size = reader.ReadPackedUInt32();

            for (int i = 0; i < (int)size; i++)
            {
                Players.Add(new Player(reader));
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.WritePackedUInt32((uint)GameId);
            writer.Write(SceneName);
            writer.Write(EnemyPlayerCountry);
            writer.Write(EnemyPlayerName);
            writer.Write((sbyte)GameMode);
            writer.WritePackedUInt32((uint)Players.Count);

            foreach (var player in Players)
            {
                player.Serialize(writer);
            }
        }

        public override string EventName
        {
            get
            {
                return "Connector.contentLoad";
            }
        }

        /// <summary>
        /// One roster entry, built from a live client player on the sending side and rebuilt from
        /// the stream on the receiving side.
        /// </summary>
        public class Player : Serializable
        {
            public string Id { get; private set; }
            public int BotId { get; private set; }
            public int AvatarId { get; private set; }
            public bool IsAlly { get; set; }
            public bool HasPremium { get; set; }
            public int Rating { get; set; }
            public Groups Group { get; private set; }
            public int FirstWeaponItemId { get; private set; }
            public int FirstWeaponCapacity { get; private set; }
            public int SecondWeaponItemId { get; private set; }
            public int SecondWeaponCapacity { get; private set; }
            public int ArmorId { get; private set; }
            public string Username { get; private set; }
            public string Country { get; private set; }
            public int FullHealth { get; private set; }

            /// <summary>
            /// Create gives non-bots a BotId of -1, so any id above zero marks a bot.
            /// </summary>
            public bool IsBot { get { return BotId > 0; } }

            public Player() { }
            public Player(NetworkReader reader)
            {
                Deserialize(reader);
            }


            /// <summary>
            /// Takes weapon data from the first and last entries of Weapons, so a player with one
            /// weapon reports it in both slots. Weapons must not be empty, because First throws on
            /// an empty sequence. Bots are detected by casting to Network.AI.Bot. Premium and
            /// rating fall back to false and 0 when PlayerInfo is null.
            /// </summary>
            public static Player Create(Network.Client.Player player)
            {
                var playerInfo = player.PlayerInfo;
                int armorId = GetArmorId(playerInfo);
                bool hasPlayerInfo = playerInfo != null;
                var bot = player as Network.AI.Bot;
                var firstWeapon = player.Weapons.First();
                var lastWeapon = player.Weapons.Last();

                return new Player
                {
                    Id = player.Id,
                    BotId = bot != null ? bot.Description.Id : -1,
                    Group = player.Group,
                    IsAlly = player.Type == Network.Client.Player.PlayerType.Ally,
                    FirstWeaponItemId = firstWeapon.Id,
                    FirstWeaponCapacity = firstWeapon.Capacity,
                    SecondWeaponItemId = lastWeapon.Id,
                    SecondWeaponCapacity = lastWeapon.Capacity,
                    ArmorId = armorId,
                    Username = player.Name,
                    AvatarId = player.AvatarId,
                    Country = player.Country,
                    HasPremium = hasPlayerInfo ? playerInfo.HasPremium : false,
                    Rating = hasPlayerInfo ? playerInfo.Rating : 0,
                    FullHealth = player.FullHealth
                };
            }

            /// <summary>
            /// Prefers the armor id in the slot map over ArmorInfo. Returns -1 when the player info
            /// is null or has neither.
            /// </summary>
            private static int GetArmorId(PlayerInfo playerInfo)
            {
                var hasArmorInfo = playerInfo != null && playerInfo.ArmorInfo != null;
                var containsArmorInSlot = playerInfo != null && playerInfo.Slots.ContainsKey("armor");
                int id = -1;

                if (containsArmorInSlot)
                {
                    id = playerInfo.Slots["armor"];
                }
                else if (hasArmorInfo)
                {
                    id = playerInfo.ArmorInfo.Id;
                }

                return id;
            }

            public void Deserialize(NetworkReader reader)
            {
                Id = reader.ReadString();
                Username = reader.ReadString();
                Country = reader.ReadString();
                // BotId and ArmorId can be -1. They are read back through an int cast, which
                // restores the sign lost by the uint cast in Serialize.
                BotId = (int)reader.ReadPackedUInt32();
                Group = (Groups)(int)reader.ReadPackedUInt32();
                FirstWeaponItemId = (int)reader.ReadPackedUInt32();
                FirstWeaponCapacity = (int)reader.ReadPackedUInt32();
                SecondWeaponItemId = (int)reader.ReadPackedUInt32();
                SecondWeaponCapacity = (int)reader.ReadPackedUInt32();
                ArmorId = (int)reader.ReadPackedUInt32();
                AvatarId = (int)reader.ReadPackedUInt32();
                Rating = (int)reader.ReadPackedUInt32();
                FullHealth = (int)reader.ReadPackedUInt32();

                // Flags are packed into one byte: bit 0 is IsAlly and bit 1 is HasPremium, so an
                // ally with premium arrives as 3.
                byte bitmask = reader.ReadByte();

                IsAlly = (bitmask & (1 << 0)) != 0;
                HasPremium = (bitmask & (1 << 1)) != 0;
            }

            public void Serialize(NetworkWriter writer)
            {
                writer.Write(Id);
                writer.Write(Username);
                writer.Write(Country);
                writer.WritePackedUInt32((uint)BotId);
                writer.WritePackedUInt32((uint)Group);
                writer.WritePackedUInt32((uint)FirstWeaponItemId);
                writer.WritePackedUInt32((uint)FirstWeaponCapacity);
                writer.WritePackedUInt32((uint)SecondWeaponItemId);
                writer.WritePackedUInt32((uint)SecondWeaponCapacity);
                writer.WritePackedUInt32((uint)ArmorId);
                writer.WritePackedUInt32((uint)AvatarId);
                writer.WritePackedUInt32((uint)Rating);
                writer.WritePackedUInt32((uint)FullHealth);

                // Bits are set in the same positions Deserialize tests, and all other bits stay
                // zero.
                byte bitmask = 0;
                bitmask = IsAlly ? (byte)(bitmask | (1 << 0)) : bitmask;
                bitmask = HasPremium ? (byte)(bitmask | (1 << 1)) : bitmask;
                writer.Write(bitmask);
            }
        }
    }
}
