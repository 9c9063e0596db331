/*
 * Placeholder adapter that reports an empty list; asking it for an item or an index throws.
 */
using System;

namespace UIExtension.Controllers
{
    public class StubAdapter : IAdapter
    {
        public int GetCount()
        {
            return 0;
        }

        public object GetItem(int position)
        {
            throw new IndexOutOfRangeException();
        }

        public int GetIndex(object item)
        {
            throw new EntryPointNotFoundException();
        }
    }
}
