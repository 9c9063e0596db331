/*
 * Syncs a unit's primary and secondary weapon ids as two packed unsigned integers, and compares
 * values by both ids.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Network
{
    public struct UnitWeapons
    {
        /// <summary>
        /// Takes the first two entries as primary and secondary; a list with fewer than two entries
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public UnitWeapons(List<Weapon> weapons)
        {
            PrimaryId = weapons[0].Id;
            SecondaryId = weapons[1].Id;
        }

        public int PrimaryId;
        public int SecondaryId;
    }

    public class SyncUnitWeaponsState : SyncValue<UnitWeapons>
    {
        public SyncUnitWeaponsState()
            : base(new UnitWeapons(), 8192u)
        {
        }

        protected override bool Equals(UnitWeapons left, UnitWeapons right)
        {
            return left.PrimaryId == right.PrimaryId && left.SecondaryId == right.SecondaryId;
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Ids are cast to uint for packing and back to int on read, in primary-then-secondary
            // order.
            writer.WritePackedUInt32((uint)Value.PrimaryId);
            writer.WritePackedUInt32((uint)Value.SecondaryId);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Value = new UnitWeapons()
            {
                PrimaryId = (int)reader.ReadPackedUInt32(),
                SecondaryId = (int)reader.ReadPackedUInt32(),
            };
        }
    }
}
