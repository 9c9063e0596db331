/*
 * Reads a weapon's slot numbers from the "slots" table of server data into a list and compares two
 * slot sets. Only the table's values are kept, in the order the table yields them; its keys are
 * dropped.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerSide.UserInfoComponents
{
    public class SlotsData : IComparable
    {
        private const string SLOTS_KEY = "slots";

        public readonly List<int> Slots = new List<int>();

        public SlotsData()
        {
        }

        public SlotsData(Dictionary<string, object> data)
        {
            if (data != null && data.ContainsKey(SLOTS_KEY))
            {
                var slotsData = JsonUtils.JsonGetHashtable(SLOTS_KEY, data);

                foreach (var pair in slotsData)
                {
                    Slots.Add(Utils.ConvertToInt(pair.Value));
                }
            }
        }

        public SlotsData(List<int> slots)
        {
            // Holds the caller's list itself, so later changes to that list show up here.
            Slots = slots;
        }

        public int CompareTo(object obj)
        {
            SlotsData other = obj as SlotsData;
            // A null or non-SlotsData argument yields 1; otherwise the two lists decide the order.
            return other != null ? Utils.CompareTo(Slots, other.Slots) : 1;
        }
    }
}
