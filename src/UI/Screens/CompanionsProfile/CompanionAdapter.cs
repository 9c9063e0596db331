/*
 * Supplies a list adapter with companions, either all of the user's companions sorted by weapon
 * class order or a list passed in unchanged. Out-of-range lookups throw, and a lookup of a missing
 * or non-companion object returns -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.CompanionsProfile
{
    public class CompanionAdapter : UIExtension.Controllers.IAdapter
    {
        private readonly List<CompanionInfo> _list = new List<CompanionInfo>();

        public CompanionAdapter(UserInfo userInfo)
        {
            _list = userInfo.Companions.ToList();
            _list.Sort(ComparerClassOrder);
        }

        public CompanionAdapter(List<CompanionInfo> companionInfos)
        {
            _list = companionInfos;
        }

        /// <summary>
        /// The parameters are named in swapped order, so this compares the second companion's class
        /// order with the first one's and the list sorts by descending Order: classes with Order 3
        /// come before those with Order 1.
        /// </summary>
        private static int ComparerClassOrder(CompanionInfo c2, CompanionInfo c1)
        {
            WeaponsClass c1Class = c1.ItemCompanion.Class;
            WeaponsClass c2Class = c2.ItemCompanion.Class;
            return c1Class.Order.CompareTo(c2Class.Order);
        }

        public int GetCount()
        {
            return _list.Count;
        }

        public object GetItem(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                throw new IndexOutOfRangeException();
            }
            return _list[index];
        }

        public int GetIndex(object item)
        {
            return _list.IndexOf(item as CompanionInfo);
        }
    }
}
