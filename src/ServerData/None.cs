/*
 * Holds a Storage reference and nothing else; both constructors only store the given storage.
 */
using System.Collections.Generic;

namespace ServerData
{
    public class None
    {
        public readonly Storage Storage;

        public None(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
        }

        public None(Storage storage)
        {
            Storage = storage;
        }
    }
}
