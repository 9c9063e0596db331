/*
 * Reports the psi power of one player, named by id, as a string followed by an Int32. Create sets
 * both values, and the serialization methods keep that order.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Psi power a player has gathered.
    /// </summary>
    public class PsiPowerData : BaseData
    {
        public const short MsgType = 1084;

        public string PlayerId { get; private set; }
        public int PsiPower { get; private set; }

        public static PsiPowerData Create(string playerId, int psiPower)
        {
            var data = DataFactory.Create<PsiPowerData>();
            data.PlayerId = playerId;
            data.PsiPower = psiPower;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            PlayerId = reader.ReadString();
            // The value travels as a whole Int32, so this message carries no fractional power.
            PsiPower = reader.ReadInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(PlayerId);
            writer.Write(PsiPower);
        }

        public override string EventName
        {
            get { return "Connector.psiPowerChanged"; }
        }
    }
}
