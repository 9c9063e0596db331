/*
 * Packs a unit's static properties for sync as two strings plus one byte holding player type,
 * rank, group and two flags. Equality and serialization cover only PlayerId, Name and that byte,
 * so AimingVelocity is neither compared nor sent.
 */
using Network.Client;
using static ServerData.Bot;
using UnityEngine.Networking;

namespace Network
{
    public struct UnitStaticState
    {
        public string PlayerId;
        public string Name;
        public bool BlockFightFinish;
        public Player.PlayerType Type;
        public RankE Rank;
        public Groups Group;
        public bool ExpandCamera;
        public float AimingVelocity;

        public byte GetData()
        {
            // Bits 0-1 hold the type, bits 2-4 the rank (None is stored as 0), bit 5 the group,
            // bit 6 ExpandCamera and bit 7 BlockFightFinish; type 2, rank 3, group 1 and
            // ExpandCamera alone give 2 + 12 + 32 + 64 = 110.
            int result = 0;
            result |= (int)Type;
            result |= ((Rank == RankE.None ? 0 : (int) Rank) << 2);
            result |= (((int) Group) << 5);
            result |= ((ExpandCamera ? 1 : 0) << 6);
            result |= ((BlockFightFinish ? 1 : 0) << 7);

            return (byte)result;
        }

        public void SetData(byte data)
        {
            Type = (Player.PlayerType)(3 & data);
            int rank = (data >> 2) & 7;
            // A packed rank of 0 is read back as (RankE)int.MaxValue, not as 0.
            Rank = (RankE)(0 == rank ? int.MaxValue : rank);
            Group = (Groups) ((data >> 5) & 1);
            ExpandCamera = (((data >> 6) & 1) != 0);
            BlockFightFinish = (((data >> 7) & 1) != 0);
        }
    }

    public class SyncUnitStaticState : SyncValue<UnitStaticState>
    {
        public SyncUnitStaticState()
            : base(new UnitStaticState(), 16u)
        {
        }

        protected override bool Equals(UnitStaticState left, UnitStaticState right)
        {
            return left.PlayerId == right.PlayerId && left.Name == right.Name && left.GetData() == right.GetData();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Value.PlayerId);
            writer.Write(Value.Name);
            writer.Write(Value.GetData());
        }

        public override void Deserialize(NetworkReader reader)
        {
            // Fields are read in the order they were written: PlayerId, Name, then the packed
            // byte.
            var state = new UnitStaticState()
            {
                PlayerId = reader.ReadString(), 
                Name = reader.ReadString(),
            };
            state.SetData(reader.ReadByte());
            Value = state;
        }
    }
}
