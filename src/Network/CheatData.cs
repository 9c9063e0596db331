/*
 * Sends one cheat command as its enum value in a 32-bit integer. Create builds the message and
 * Deserialize reads the value back.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class CheatData : BaseData
	{
		public const short MsgType = 1086;
		/// <summary>
		/// Members take implicit values in declaration order, so their order is part of the wire
		/// format. For example, KillEnemies is 4, and inserting a member earlier would shift every
		/// later code.
		/// </summary>
		public enum CheatCode {
			DisableImmortalMode,
			EnableImmortalMode,
			DisableOneShotMode,
			EnableOneShotMode,
			KillEnemies,
			KillCompanion,
			KillSelf,
			AddPsiPower,
			EnableUndeadMode,
			EnableEndlessAmmoMode,
			DisableEndlessAmmoMode,
			EnableBlankShotMode,
			DisableBlankShotMode
		}

		public override string EventName { get { return "Connector.cheat"; } }
		public CheatCode Cheat { get; private set; }

		public static BaseData Create(CheatCode cheat) {
			var data = DataFactory.Create<CheatData> ();
			data.Cheat = cheat;
			return data;
		}

		public override void Deserialize (NetworkReader reader) {
			Cheat = (CheatCode)reader.ReadInt32();
		}

		public override void Serialize (NetworkWriter writer) {
			writer.Write((int)Cheat);
		}
	}
}
