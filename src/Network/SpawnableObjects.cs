using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    /// <summary>
    /// The table of prefabs that can be spawned over the network: the index of a prefab in it
    /// is what a SpawnData message carries. Loaded once from Resources.
    /// </summary>
    public class SpawnableObjects : ScriptableObject
    {
        public const string RESOURCE_PATH = "SpawnableObjects";

        [Serializable]
        public class Item
        {
            public string Path;

            [SerializeField]
            private string _assetId = string.Empty;

            public NetworkHash128 AssetId
            {
                get { return NetworkHash128.Parse(_assetId); }
            }
        }

        private static SpawnableObjects _instance;

        public List<Item> Objects = new List<Item>();

        public static SpawnableObjects Get()
        {
            if (_instance == null)
            {
                _instance = Resources.Load<SpawnableObjects>(RESOURCE_PATH);
            }
            if (_instance == null)
            {
                _instance = CreateInstance<SpawnableObjects>();
            }
            return _instance;
        }

        /// <summary>
        /// -1 when the prefab is not in the table.
        /// </summary>
        public int GetIndexByAssetId(NetworkHash128 assetId)
        {
            var assetIdText = assetId.ToString();
            return Objects.FindIndex(item => item.AssetId.ToString() == assetIdText);
        }

        public string GetResourcePathByIndex(int index)
        {
            return index >= 0 && index < Objects.Count ? Objects[index].Path : null;
        }

        public string GetPath(NetworkHash128 assetId)
        {
            return GetResourcePathByIndex(GetIndexByAssetId(assetId));
        }
    }
}
