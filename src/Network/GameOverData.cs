/*
 * Describes the end of a game: the outcome, the mode, a local game id, who killed the player, the
 * players who lost and each player's damage. Several Create overloads build it from typed
 * arguments or from a JSON-style payload dictionary. All of them go through a private Create that
 * sets status, mode and game id and marks the bot killer id as -1. SetStatus and SetBotKillerId
 * return this, so further changes can be chained. Serialize and Deserialize share a fixed order:
 * status, mode, game id, the killer fields, the lost-player list and then the damage list, each
 * list preceded by its count.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Network
{
	using Newtonsoft.Json.Linq;
	using System.Linq;
	using Assets.Scripts.Common;

	public class GameOverData : BaseData
    {
        /// <summary>
        /// Status is stored as a byte: Defeat is 0, Victory is 1 and Game is 2.
        /// </summary>
        public enum Status : byte
        {
            Defeat = 0,
            Victory,
            Game
        }

        public const short MsgType = 1017;

        public Status CurrentStatus { get; private set; }

        public GameMode Mode { get; private set; }

        public int LocalGameId { get; private set; }

		public int BotKillerDescriptionId { get; private set; }
		public string KillerId {get; private set;}

		public class DamagePercentInfo
		{
			public string PlayerId;
			public int Damage;
			public Groups Group;
		}

		public List<DamagePercentInfo> DamageInfo;
		public List<string> LoosedPlayersIds;
		public double BlueHealthPercent;
		public double RedHealthPercent;

		public GameOverData()
		{
			DamageInfo = new List<DamagePercentInfo>();
			LoosedPlayersIds = new List<string>();
		}

        /// <summary>
        /// This overload passes -1 as the game id to the private Create and then overwrites it, so
        /// LocalGameId ends up as gameId. damageInfo is kept by reference, while the lost player
        /// ids are copied into the existing list.
        /// </summary>
        public static GameOverData Create(Status status, int gameId, GameMode mode, List<DamagePercentInfo> damageInfo, List<string> loosedPlayersIds)
        {
            GameOverData result = Create(status, mode, -1);
            result.LocalGameId = gameId;
            result.DamageInfo = damageInfo;

			result.LoosedPlayersIds.Clear();
			result.LoosedPlayersIds.AddRange(loosedPlayersIds);

            return result;
        }

		/// <summary>
		/// Missing keys fall back to defaults: Defeat status, game id -1, bot killer id -1 and an
		/// empty killer id. The mode is always Normal.
		/// </summary>
		public static GameOverData Create(Dictionary<string, object> payload)
		{
			Status status = (Status)(byte)JsonUtils.JsonGetInt("status", payload, (int)Status.Defeat);
			int localGameId = JsonUtils.JsonGetInt("gameId", payload, -1);

			GameOverData result = Create(status, GameMode.Normal, localGameId);
			result.BotKillerDescriptionId = JsonUtils.JsonGetInt("killerBotId", payload, -1);
			result.KillerId = JsonUtils.JsonGetString("killerId", payload, string.Empty);

			result.DamageInfo.Clear();
			// damageInfo is read as a dictionary whose keys are ignored. Each value is converted
			// to a dictionary holding playerId, damage and groups.
			Dictionary<string, object> damageInfo = JsonUtils.JsonGetDict("damageInfo", payload);
			foreach(var pair in damageInfo)
			{
				Dictionary<string, object> info = JsonUtils.CastToDictonary(pair.Value);
				result.DamageInfo.Add( new DamagePercentInfo() 
				{ 
					PlayerId = JsonUtils.JsonGetString("playerId", info, string.Empty),
				    Damage = JsonUtils.JsonGetInt("damage", info, 0),
					Group = (Groups)JsonUtils.JsonGetInt("groups", info, 0)
				});
			}

			result.LoosedPlayersIds.Clear();
			Dictionary<string, object> loosedPlayers = JsonUtils.JsonGetDict("loosedPlayersIds", payload);
			foreach(var pair in loosedPlayers)
			{
				// Values that are not strings become null through the as cast.
				result.LoosedPlayersIds.Add(pair.Value as string);
			}

			return result;
		}

		/// <summary>
		/// This overload uses Normal mode and keeps damageInfo by reference. It does not touch the
		/// lost player list.
		/// </summary>
		public static GameOverData Create(Status status, int gameId, List<DamagePercentInfo> damageInfo)
		{
            GameOverData result = Create(status, GameMode.Normal, gameId);
			result.DamageInfo = damageInfo;

			return result;
		}

        /// <summary>
        /// Of the public overloads shown, this two-argument form is the only one that uses Training
        /// mode.
        /// </summary>
        public static GameOverData Create(Status status, int gameId)
        {
            return Create(status, GameMode.Training, gameId);
        }

        private static GameOverData Create(Status status, GameMode mode, int gameId)
        {
            GameOverData result = DataFactory.Create<GameOverData>();
            result.Mode = mode;
            result.LocalGameId = gameId;
			result.CurrentStatus = status;
			result.BotKillerDescriptionId = -1;

            return result;
        }

        public GameOverData SetStatus(Status status)
        {
            CurrentStatus = status;
            return this;
        }

		/// <summary>
		/// Overwrites both killer fields from the player: the bot killer id from
		/// GetCurrentBotKillerId and the killer id from the statistics' LastKillerId.
		/// </summary>
		public GameOverData SetBotKillerId(Client.Player player)
		{
			BotKillerDescriptionId = player.GetCurrentBotKillerId();
			KillerId = player.GetStatistics().LastKillerId;
			return this;
		}

        public override void Deserialize(NetworkReader reader)
        {
            CurrentStatus = (Status)reader.ReadByte();
            // Mode travels as a signed byte, so its values must fit -128 to 127.
            Mode = (GameMode)reader.ReadSByte();
            LocalGameId = reader.ReadInt32();
			BotKillerDescriptionId = reader.ReadInt32();
			KillerId = reader.ReadString();
			// Lost players come before damage info on the wire, and each list starts with an Int32
			// count. Clearing a list before reading replaces any earlier contents.
			int loosedPlayersCount = reader.ReadInt32();
			LoosedPlayersIds.Clear();
			for(int i = 0; i < loosedPlayersCount; ++i)
				LoosedPlayersIds.Add(reader.ReadString());

			int damageInfoCount = reader.ReadInt32();
			DamageInfo.Clear();
			for(int i = 0; i < damageInfoCount; ++i)
			{
				// Object initializer members are evaluated in textual order, so PlayerId, Damage
				// and Group are read in the order Serialize writes them.
				DamageInfo.Add(new DamagePercentInfo()
				{
					PlayerId = reader.ReadString(),
					Damage = reader.ReadInt32(),
					Group = (Groups)reader.ReadInt32()
				});
			}
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write((byte)CurrentStatus);
            writer.Write((sbyte)Mode);
            writer.Write(LocalGameId);
			writer.Write(BotKillerDescriptionId);
			writer.Write(KillerId);
			writer.Write(LoosedPlayersIds.Count);

			// The method group conversion writes each id with the string overload of Write.
			LoosedPlayersIds.ForEach(writer.Write);

			writer.Write(DamageInfo.Count);
			DamageInfo.ForEach
			(
				data =>
				{
					writer.Write(data.PlayerId);
					writer.Write(data.Damage);
					writer.Write((int)data.Group);
				}
			);
        }

		public override string EventName
		{
			get
			{
				return "Connector.gameOver";
			}
		}
	}
}
