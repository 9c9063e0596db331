using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Shows a healing effect, loaded from the given resource path, on the unit with the given net
    /// id.
    /// </summary>
    public class UnitSpawnMedicFxData : BaseData
    {
        public const short MsgType = 2009;

        public uint NetId { get; private set; }
        public string Path { get; private set; }

        public static UnitSpawnMedicFxData Create(uint netId, string path)
        {
            var data = DataFactory.Create<UnitSpawnMedicFxData>();
            data.NetId = netId;
            data.Path = path;
            return data;
        }

        public override void Deserialize(NetworkReader reader)
        {
            NetId = reader.ReadPackedUInt32();
            Path = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(NetId);
            writer.Write(Path);
        }

        public override string EventName
        {
            get { return "UnitSpawnMedicFxData.showEffect"; }
        }
    }
}
