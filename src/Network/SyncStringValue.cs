/*
 * Syncs a single string value: Equals compares contents with ==, Serialize writes Value as a
 * string, and Deserialize reads one back into Value.
 */
using UnityEngine.Networking;

namespace Network
{
    public class SyncStringValue : SyncValue<string>
    {
        public SyncStringValue(string defaultValue, uint flag)
            : base(defaultValue, flag)
        { }

        protected override bool Equals(string left, string right)
        {
            return left == right;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Value = reader.ReadString();
        }
    }
}
