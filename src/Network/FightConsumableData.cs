/*
 * Snapshots a player's consumables for a fight as a list of slots. Each slot has a consumable type
 * and a map from item id to count. Create builds the slots from the player's consumable wrappers,
 * Serialize writes them as nested counted lists of packed unsigned integers, and Deserialize
 * rebuilds the same structure.
 */
using Network;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Network
{
    using Client;
	using Client.Consumable;

    public class FightConsumableData : BaseData
    {
		public const short MsgType = 1095;

		public class Slot
		{
			public ConsumableType Type;
			public Dictionary<int, int> Consumables;
		}

		public List<Slot> Slots;

        public FightConsumableData()
        {
            Slots = new List<Slot>();
        }

		public override string EventName
        {
			get
			{
				return "Connector.fightConsumableData";
			}
        }

		public static FightConsumableData Create(Player player)
        {
			var data = DataFactory.Create<FightConsumableData>();

			// The list is cleared before filling, so any slots already present are dropped.
			data.Slots.Clear();
			foreach(var wrapper in player.ConsumableWrappers)
			{
				Slot slot = new Slot();
				slot.Type = wrapper.Type;
				slot.Consumables = new Dictionary<int, int>();

				foreach(var innerConsumable in wrapper.InnerConsumables)
				{
					// Empty or negative stacks are skipped. A slot can therefore end up with no
					// entries, but it is still added.
					if(innerConsumable.Count <= 0)
						continue;

					// Dictionary.Add throws on a repeated id, so each wrapper must list any id at
					// most once.
					slot.Consumables.Add(innerConsumable.Id, innerConsumable.Count);
				}
				data.Slots.Add(slot);
			}

            return data;
        }

		public override void Serialize(NetworkWriter writer)
        {
			// The wire layout is the slot count, then for each slot its type, its entry count and
			// its id/count pairs. For example, one slot of type 2 holding id 7 with count 3
			// becomes 1, 2, 1, 7, 3.
			writer.WritePackedUInt32((uint)Slots.Count);
			foreach(var slot in Slots)
			{
				writer.WritePackedUInt32((uint)slot.Type);
				writer.WritePackedUInt32((uint)slot.Consumables.Count);
				foreach(var pair in slot.Consumables)
				{
					writer.WritePackedUInt32((uint)pair.Key);
					writer.WritePackedUInt32((uint)pair.Value);
				}
			}
        }

        public override void Deserialize(NetworkReader reader)
        {
			Slots.Clear();
			uint slotCount = reader.ReadPackedUInt32();
			for(int i = 0; i < slotCount; ++i)
			{
				Slot slot = new Slot();
				slot.Type = (ConsumableType)reader.ReadPackedUInt32();
				slot.Consumables = new Dictionary<int, int>();
				uint consumablesCount = reader.ReadPackedUInt32();
				for(int j = 0; j < consumablesCount; ++j)
				{
					// C# evaluates arguments left to right, so the key is read before the value,
					// matching the id-then-count write order. A repeated id in the stream also
					// throws here.
					slot.Consumables.Add((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
				}
				Slots.Add(slot);
			}
        }
	}
}
