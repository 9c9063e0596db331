/*
 * Groups the consumables of one type, tracks which one is selected, and runs a countdown Timer
 * that is shared among them. The constructor selects the first consumable with stock, or else the
 * first in the list. The setter ignores null and accepts only a consumable whose Id matches one in
 * the list. FirstAidKit writes its cooldown into this Timer so that medkits wait together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Network.AI;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

namespace Network.Client.Consumable
{
    public class ConsumableWrapper : IDisposable, IHasUpdate
    {
        private BaseConsumable _selectedConsumable;

        public ConsumableType Type { get; private set; }

        public List<BaseConsumable> InnerConsumables { get; private set; }

        public BaseConsumable SelectedConsumable
        {
            get
            {
                return _selectedConsumable;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Because matching is by Id, a different instance with a listed Id can still
                // become the selected one.
                if (InnerConsumables.Any(consumable => consumable.Id == value.Id))
                {
                    _selectedConsumable = value;
                }
            }
        }

        public float Timer { get; set; }

        public ConsumableWrapper(ConsumableType type, List<BaseConsumable> innerConsumables)
        {
            Type = type;
            InnerConsumables = innerConsumables;
            SelectedConsumable = InnerConsumables.FirstOrDefault(consumable => consumable.Count > 0);
            // With an empty list, the selection stays null.
            if (SelectedConsumable == null && InnerConsumables.Count > 0)
            {
                SelectedConsumable = InnerConsumables.First();
            }
        }

        public void Dispose()
        {
            SelectedConsumable.Dispose();
        }

        public void UpdateLogic(Player player)
        {
            if (Timer > 0)
            {
                // Clamp stops Timer at zero. Example: 0.1 with a delta of 0.25 becomes 0, not
                // -0.15.
                Timer = Mathf.Clamp(Timer - GameTime.DeltaTime, 0, Timer);
            }
        }
    }
}
