/*
 * Answers with a status string once asset bundles have loaded; the status is the only payload.
 */
using UnityEngine.Networking;

namespace Network
{
    public class AssetBundlesLoadedData : BaseData
    {
        public const short MsgType = 1072;

        public AssetBundlesLoadedData() { }

        /// <summary>
        /// Unlike Create, this constructor bypasses DataFactory.
        /// </summary>
        public AssetBundlesLoadedData(string status)
        {
            Status = status;
        }

        public override short MessageType { get { return AssetBundlesLoadedData.MsgType; } }

        public string Status { get; set; }

        public static AssetBundlesLoadedData Create(string status)
        {
            var instance = DataFactory.Create<AssetBundlesLoadedData>();
            instance.Status = status;

            return instance;
        }

        public override void Deserialize(NetworkReader reader)
        {
            Status = reader.ReadString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Status);
        }

        public override string EventName
        {
            get
            {
                return "Connector.assetsBundlesLoaded";
            }
        }
    }
}
