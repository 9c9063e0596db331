/*
 * Carries a resurrection offer for one player: the target's id, how many resurrections he has
 * used, whether he can pay and whether this one is free. Create fills the four fields through
 * DataFactory, and the two serialization methods write and read them in one fixed order.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Offers the dead player a resurrection: how many he has used and whether he can pay.
    /// </summary>
    public class OfferResurrectData : BaseData
    {
        public const short MsgType = 1076;

        public string TargetPlayerId { get; private set; }
        public int PlayerResurrectsCount { get; private set; }
        public bool EnoughMoney { get; private set; }
        public bool FreeResurrection { get; private set; }

        public static OfferResurrectData Create(string targetPlayerId, int playerResurrectsCount, bool enoughMoney, bool freeResurrection)
        {
            var data = DataFactory.Create<OfferResurrectData>();
            data.TargetPlayerId = targetPlayerId;
            data.PlayerResurrectsCount = playerResurrectsCount;
            data.EnoughMoney = enoughMoney;
            data.FreeResurrection = freeResurrection;
            return data;
        }

        /// <summary>
        /// Reads a string, an Int32 and then two booleans, the same order Serialize writes them;
        /// reordering either side shifts every later field.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            TargetPlayerId = reader.ReadString();
            PlayerResurrectsCount = reader.ReadInt32();
            EnoughMoney = reader.ReadBoolean();
            FreeResurrection = reader.ReadBoolean();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(TargetPlayerId);
            writer.Write(PlayerResurrectsCount);
            writer.Write(EnoughMoney);
            writer.Write(FreeResurrection);
        }

        public override string EventName
        {
            get { return "Connector.offerResurrect"; }
        }
    }
}
