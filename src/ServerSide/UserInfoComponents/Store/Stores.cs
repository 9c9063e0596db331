/*
 * Keeps one StoreController per store id and routes each store's record from a server update to
 * it, sending one event after all are updated.
 */
using System.Collections.Generic;
using AmfData;
using Assets.Scripts.Common;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents.Store
{
	public class Stores
	{
		public const string EVENT_STORES_UPDATES = "Stores.EventStoresUpdates";
		private const string STORES_KEY = "stores";

		private Dictionary<int, StoreController> _stores = new Dictionary<int, StoreController>();

		public Stores()
		{
		}

		public void Update(Dictionary<string, object> data)
		{
			// Without the stores key nothing is updated and no event is sent.
			if (!data.ContainsKey(STORES_KEY))
			{
				return;
			}

			Dictionary<string, object> stores = JsonUtils.JsonGetHashtable(STORES_KEY, data);
			foreach (KeyValuePair<string, object> keyValuePair in stores)
			{
				int storeTypeId = keyValuePair.Key.ConvertToInt();
				StoreController store = GetStore(storeTypeId);
				CMixArray data1 = keyValuePair.Value as CMixArray;
				store.Update(data1.Dynamic);
			}
			CommandsStreams.Main.OnNext(EVENT_STORES_UPDATES);
		}

		public StoreController GetStore(int id)
		{
			// Controllers are created on first request and then reused, so a store fetched before
			// its data arrives is the same object Update fills later.
			if (!_stores.ContainsKey(id))
			{
				_stores[id] = new StoreController(id);
			}

			return _stores[id];
		}
	}
}
