/*
 * Wraps a league list and a table-row list in the IAdapter count, item and index interface. Both
 * adapters keep the caller's list by reference, so later changes to that list show up in their
 * results.
 */
using System;
using System.Collections.Generic;
using ServerData;
using UI.Leauges;


namespace UI.Screens.LeagueScreen
{ 
    public class LeagueListStorageAdapter : UIExtension.Controllers.IAdapter
    {
        private readonly List<Leagues> _list;
         
        public LeagueListStorageAdapter(List<Leagues> list)
        {
            _list = list;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public object GetItem(int index)
        {
            // Rejects indices outside 0..Count-1 with IndexOutOfRangeException rather than the
            // list's own ArgumentOutOfRangeException.
            if (index < 0 || index >= _list.Count)
                throw new IndexOutOfRangeException();

            return _list[index];
        }

        public int GetIndex(object item)
        {
            // The as cast turns any non-Leagues argument into null, which IndexOf reports as -1
            // unless the list holds a null entry.
            return _list.IndexOf(item as Leagues);
        }
    }

    public class LeagueRowDataAdapter : UIExtension.Controllers.IAdapter
    {
        private readonly List<LeagueRowData> _list;
         
        public LeagueRowDataAdapter(List<LeagueRowData> list)
        {
            _list = list;
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public object GetItem(int index)
        {
            if (index < 0 || index >= _list.Count)
                throw new IndexOutOfRangeException();

            return _list[index];
        }

        public int GetIndex(object item)
        {
            // A non-LeagueRowData argument becomes null through the cast, giving -1 unless the
            // list contains null.
            return _list.IndexOf(item as LeagueRowData);
        }

        /// <summary>
        /// Plain settable row record read through this adapter; Place and SelfRow are stored as
        /// given, with no checks.
        /// </summary>
        public class LeagueRowData : IOrderableLeagueItem
        {
            public int Uid { get; set; }
            public int Rating { get; set; }
            public int Avatar { get; set; }
            public int Level { get; set; }
            public string Country { get; set; }
            public string Name { get; set; }
            public int Place { get; set; }
            public bool SelfRow { get; set; }
        }
    }
}
