/*
 * List adapter that gives a list controller index-based access to weapon entries.
 */
using System;
using System.Collections.Generic;
using ServerSide.UserInfoComponents;
using UIExtension.Controllers;

namespace UI.Screens.PlayerProfile.Weapons
{
    public class WeaponAdapter : IAdapter
    {
        private IList<WeaponData> _list = new List<WeaponData>();

        public WeaponAdapter(List<WeaponData> list)
        {
            _list = list;
        }
        
        public int GetCount()
        {
            return _list.Count;
        }

        /// <summary>
        /// An out-of-range index throws instead of returning null.
        /// </summary>
        public object GetItem(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                throw new IndexOutOfRangeException();
            }
            return _list[index];
        }

        /// <summary>
        /// An item that is not a WeaponData is looked up as null, so it gives -1 unless the list
        /// holds a null entry.
        /// </summary>
        public int GetIndex(object item)
        {
            return _list.IndexOf(item as WeaponData);
        }

        public class WeaponData
        {            
            public WeaponData(WeaponInfo info)
            {
                Info = info;
            }

            public WeaponInfo Info { get; private set; }
        }
    }
}
