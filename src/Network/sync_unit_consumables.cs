/*
 * Syncs a unit's consumables as a map from int key to int count: Serialize writes the entry count
 * and then each key and value as packed integers, and Deserialize builds a new dictionary from
 * them and assigns it as Value.
 */
using System;
using System.Collections.Generic;
using RSG.Promises;
using UnityEngine.Networking;

namespace Network
{
    public struct UnitConsumables
    {
        public Dictionary<int, int> Consumables;

        public UnitConsumables(Dictionary<int, int> consumables)
        {
            this.Consumables = consumables;
        }
    }

    public class SyncUnitConsumablesState : SyncValue<UnitConsumables>
    {
        public SyncUnitConsumablesState() : base(default(UnitConsumables), 33554432u)
        { }

        protected override bool Equals(UnitConsumables left, UnitConsumables right)
        {
            // Compares dictionary references rather than contents, so a dictionary edited in place
            // still counts as equal to itself.
            return left.Consumables == right.Consumables;
        }

        public override void Serialize(NetworkWriter writer)
        {
            // Needs Value.Consumables to be set; the default value passed by the constructor holds
            // a null dictionary.
            writer.WritePackedUInt32((uint)this.Value.Consumables.Count);

            this.Value.Consumables.Each(pair =>
            {
                writer.WritePackedUInt32((uint)pair.Key);
                writer.WritePackedUInt32((uint)pair.Value);
            });
        }

        public override void Deserialize(NetworkReader reader)
        {
            Dictionary<int, int> consumables = new Dictionary<int, int>();
            var count = reader.ReadPackedUInt32();

            for (int i = 0; i < count; i++)
            {
                // Negative ints survive the trip because the uint casts on both sides keep the
                // same bits.
                int key = (int) reader.ReadPackedUInt32();
                int value = (int) reader.ReadPackedUInt32();
                consumables[key] = value;
            }

            this.Value = new UnitConsumables()
            {
                Consumables = consumables,
            };
        }
    }
}
