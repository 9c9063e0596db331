/*
 * Exposes a list of item infos through IAdapter by count, index and reverse lookup. The list
 * reference passed in is the one kept.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using UIExtension.Controllers;

namespace UI.Screens.PlayerProfile
{
    public class ProfileListItemAdapter : IAdapter
    {
        private readonly List<IItemInfo> _items;

        public ProfileListItemAdapter(List<IItemInfo> items)
        {
            _items = items;
        }

        public int GetCount()
        {
            return _items.Count;
        }

        public object GetItem(int index)
        {
            return _items[index];
        }

        public int GetIndex(object item)
        {
            // Returns -1 when the item is absent; an argument that is not an IItemInfo throws on
            // the cast.
            return _items.IndexOf((IItemInfo)item);
        }
    }
}
