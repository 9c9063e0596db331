/*
 * Carries an unlock request for one cover slot as three packed unsigned integers; Create fills the
 * fields, Serialize writes the part Id, the part Index and then the slot, and Deserialize reads
 * them back in that same order.
 */
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// Message asking that a cover slot on a destructible part be unlocked, addressed by the part's
    /// Id and Index plus a slot number.
    /// </summary>
    public class UnlockCoverData : BaseData
    {
        public const short MsgType = 1110;
        public override short MessageType { get { return MsgType; } }

        public const string EVENT_UNLOCK_COVER_MESSAGE = "UnlockCoverData.unlockCoverMessage";

        public DestructablePart.PartIndex PartIndex { get; private set; }
        public int SlotIndex { get; private set; }

        public static UnlockCoverData Create(DestructablePart.PartIndex partIndex, int slotIndex)
        {
            var unlockCoverData = DataFactory.Create<UnlockCoverData>();

            unlockCoverData.PartIndex = partIndex;
            unlockCoverData.SlotIndex = slotIndex;

            return unlockCoverData;
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Reads in the order Serialize writes (Id, Index, slot); changing the order on one
            // side alone shifts every later field.
            this.PartIndex = new DestructablePart.PartIndex()
            {
                Id = (int)reader.ReadPackedUInt32(),
                Index = (int)reader.ReadPackedUInt32()
            };
            this.SlotIndex = (int)reader.ReadPackedUInt32();
        }

        public override void Serialize(NetworkWriter writer)
        {
            // The casts keep the bits, so a negative int such as -1 is written as 4294967295 and
            // comes back as -1 after the int cast on read.
            writer.WritePackedUInt32((uint)this.PartIndex.Id);
            writer.WritePackedUInt32((uint)this.PartIndex.Index);
            writer.WritePackedUInt32((uint)this.SlotIndex);
        }

        public override string EventName
        {
            get
            {
                return EVENT_UNLOCK_COVER_MESSAGE;
            }
        }
    }
}
