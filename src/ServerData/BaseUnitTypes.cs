/*
 * Builds a read-only record for one unit type from a parsed JSON dictionary and keeps the shared
 * Storage so that the price can be built against it. The constructor reads every field once.
 * CurrentPrice converts the stored Money each time it is called.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class BaseUnitTypes : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly String Title;
        public readonly String GeyserPrefab;
        public readonly String GeyserTablePrefab;
        public readonly Money Price;

        public BaseUnitTypes(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            // Each literal backslash followed by n in the text becomes a real line break, and
            // every string field below gets the same treatment.
            Title = getValue.GetString("title").Replace("\\n", "\n");
            GeyserPrefab = getValue.GetString("geyserPrefab").Replace("\\n", "\n");
            GeyserTablePrefab = getValue.GetString("geyserTablePrefab").Replace("\\n", "\n");
            // The nested price object is taken by key with GetHash and wrapped in a Money tied to
            // the same storage.
            Price = new Money(storage, GetHash(data, "price"));
        }

        /// <summary>
        /// The price of a slot for this unit type.
        /// </summary>
        public ServerSide.UserInfo.MoneyCount CurrentPrice()
        {
            // Converts Price through MoneyCount.CreateFromServerMoneyCount on every call, and
            // nothing is cached between calls.
            return ServerSide.UserInfo.MoneyCount.CreateFromServerMoneyCount(Price);
        }
    }
}
