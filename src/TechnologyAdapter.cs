/*
 * Exposes a list of technology entries through IAdapter: the count, a bounds-checked lookup by
 * position, and the reverse lookup of an entry's position.
 */
using System;
using System.Collections.Generic;
using ServerSide;
using UIExtension.Controllers;

public class TechnologyAdapter : IAdapter
{
    public class Data
    {
        public UserInfo.Technology UserTechnology;
    }

    private readonly IList<Data> _list = new List<Data>();

    public TechnologyAdapter(List<Data> list)
    {
        _list = list;
    }

    public int GetCount()
    {
        return _list.Count;
    }

    public object GetItem(int index)
    {
        if ((index < 0) || (index >= _list.Count))
        {
            throw new IndexOutOfRangeException();
        }

        return _list[index];
    }

    public int GetIndex(object item)
    {
        // An item that is not Data becomes null, so it matches only a null entry in the list; a
        // miss returns -1.
        return _list.IndexOf(item as Data);
    }
}
