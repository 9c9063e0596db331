/*
 * Demonstrates a virtual list. SimpleAdapter supplies 100 entries labelled "item 0" to "item 99",
 * and SimpleVirtualList attaches it in Start. For each shown row, UpdateItem writes the entry's
 * Name into the row's Item label. The adapter's data is fixed after construction.
 */
using System.Collections.Generic;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace Example.UI.Controllers
    {
    public class Item : MonoBehaviour
        {
        public Text Label;
        public void Init(string text)
            {
            Label.text = text;
            }
        }
    public class SimpleAdapter : IAdapter
        {
        public class SimpleItemData
            {
            public SimpleItemData(string name)
                {
                Name = name;
                }

            public string Name { get; private set; }
            }

        IList<SimpleItemData> _list = new List<SimpleItemData>();

        public SimpleAdapter()
            {
            for (int i = 0; i < 100; i++)
                {
                _list.Add(new SimpleItemData("item " + i));
                }
            }

        public int GetCount()
            {
            return _list.Count;
            }

        public object GetItem(int index)
            {
            // Out-of-range indices throw instead of returning null.
            if (index < 0 || index >= _list.Count)
                throw new System.IndexOutOfRangeException();
            return _list[index];
            }

        public int GetIndex(object item)
            {
            // Gives -1 for anything that is not a SimpleItemData from this list, including null.
            return _list.IndexOf(item as SimpleItemData);
            }
        }
    public class SimpleVirtualList : VirtualList
        {
        void Start()
            {
            SetAdapter(new SimpleAdapter());
            }

        protected override void UpdateItem(GameObject go, object data)
            {
            // Expects every row object to carry an Item component and the data to be a
            // SimpleItemData.
            go.GetComponent<Item>().Init((data as SimpleAdapter.SimpleItemData).Name);
            }
        }
    }
