/*
 * Read-only adapter that gives the virtual list access to missions and their earned star counts,
 * by count, by index and by reverse lookup.
 */
using System;
using System.Collections.Generic;
using ServerData;
using UIExtension.Controllers;

namespace UI.Screens.Campaign
{
    public class CampaignAdapter : IAdapter
    {
        public class MissionData
        {
            public MissionData(Mission mission, int stars)
            {
                MissionItem = mission;
                Stars = stars;
            }

            public Mission MissionItem { get; private set; }

            public int Stars { get; private set; }
        }

        private IList<MissionData> _list = new List<MissionData>();

        public CampaignAdapter(List<MissionData> list)
        {
            // Replaces the initializer's empty list with the caller's list as given, so the count
            // reflects that list.
            _list = list;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public object GetItem(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                // Out-of-range indices throw instead of returning null.
                throw new IndexOutOfRangeException();
            }

            return _list[index];
        }

        public int GetIndex(object item)
        {
            // Objects that are not MissionData become null, so the lookup returns the index of a
            // null entry, or -1.
            return _list.IndexOf(item as MissionData);
        }
    }
}
