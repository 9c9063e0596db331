/*
 * Carries a chat sticker choice together with the id of the player who sent it. The sticker type
 * is written as a 32-bit integer and the player id as a string after it. Create fills an instance
 * made by the factory, and Serialize and Deserialize must keep the same field order.
 */
using System;

namespace Network
{
	public class ChatStickerData : BaseData
	{
		public GamePlay.BattleHUD.ChatStickers.TypeE SticherType { get; private set; }
		public string PlayerId { get; private set; }
		public const short MsgType = 1078;

		public static ChatStickerData Create(GamePlay.BattleHUD.ChatStickers.TypeE type, string playerId)
		{
			var data = DataFactory.Create<ChatStickerData>();
			data.SticherType = type;
			data.PlayerId = playerId;
			return data;
		}

		public override void Deserialize(UnityEngine.Networking.NetworkReader reader)
		{
			SticherType = (GamePlay.BattleHUD.ChatStickers.TypeE)reader.ReadInt32();
			PlayerId = reader.ReadString();
		}

		public override void Serialize(UnityEngine.Networking.NetworkWriter writer)
		{
			writer.Write((Int32)SticherType);
			writer.Write(PlayerId);
		}

		public override string EventName { get{ return "Connector.chatSticker"; } }
	}
}
