/*
 * Stores a network asset id as a serialized string and parses it into a NetworkHash128 on first
 * read, caching the result.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
	public class AssetId : MonoBehaviour
	{
		public NetworkHash128 NetAssetId
		{
			get
			{
				// While the cached hash is invalid, every read parses the string again.
				if (!_cache.IsValid())
				{
					_cache = NetworkHash128.Parse(_assetId);
				}
				return _cache;
			}
		}

		[SerializeField]
		string _assetId = string.Empty;
		NetworkHash128 _cache;

		void OnValidate()
		{
		}
	}
}
