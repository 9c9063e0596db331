/*
 * Defines a base component that a networked game object can build on to carry its spawn identity
 * and its custom spawn data type. It also holds a loose bag of per-object settings. The asset
 * index is resolved lazily from the object's components and cached. The spawn and unspawn event
 * hooks do nothing until a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Network
{
    public abstract class AbstractSpawnable<T> : MonoBehaviour, ISpawnable where T : BaseData
    {
        /// <summary>
        /// Holds arbitrary values by string key for GetSetting and SetSetting; any value type can
        /// be stored because values are kept as object.
        /// </summary>
        private Dictionary<string, object> _additionalSet = new Dictionary<string, object>();

        public uint AssetId { get; set; }
        public uint SpawnNetId { get; set; }

        #region Events

        public virtual void OnSpawnOnClient(ISpawnable spawnable, SpawnData data)
        {
        }

        public virtual void OnSpawnOnServer(Game game, SpawnData data, ISpawnable spawnable)
        {
        }

        public virtual void OnUnspawnOnClient(ISpawnable spawnable, UnspawnData data)
        {
        }

        public virtual void OnUnspawnOnServer(Game game, UnspawnData data)
        {
        }

        #endregion

        #region Custom data

        public abstract BaseData GetCustomData();

        #endregion

        #region Additional Setting

        public virtual GameObject GetGameObject()
        {
            return gameObject;
        }

        public virtual Vector3 GetPosition()
        {
            return transform.position;
        }

        public virtual uint GetAssetId()
        {
            // Zero means "not resolved yet", so a resolved index is returned directly. An index
            // that itself resolves to 0 is looked up again on every call.
            if (AssetId != 0)
            {
                return AssetId;
            }

            // AssetId here is the component type, not the property of the same name; its
            // NetAssetId takes precedence over the NetworkIdentity asset id.
            var syncSpawnable = GetGameObject().GetComponent<AssetId>();
            if (syncSpawnable != null)
            {
                AssetId = (uint) SpawnableObjects.Get().GetIndexByAssetId(syncSpawnable.NetAssetId);
            }
            else
            {
                NetworkIdentity id = GetGameObject().GetComponent<NetworkIdentity>();
                if (id != null)
                {
                    AssetId = (uint) SpawnableObjects.Get().GetIndexByAssetId(id.assetId);
                }
                else
                {
                    // With neither component present the property stays 0, and 0 is returned.
                    Debug.LogError("Error get spawnId failure. NetworkIdentity not found.");
                }
            }
            return AssetId;
        }

        public T1 GetSetting<T1>(string key)
        {
            if (_additionalSet.ContainsKey(key))
            {
                // The cast must match the stored type exactly for value types: a boxed int read
                // back as T1 = long throws InvalidCastException. A missing key yields default(T1),
                // e.g. 0 or null.
                return (T1)_additionalSet[key];
            }
            return default(T1);
        }

        public void SetSetting<T1>(string key, T1 value)
        {
            if (_additionalSet.ContainsKey(key))
            {
                _additionalSet[key] = value;
            }
            else
            {
                _additionalSet.Add(key, value);   
            }
        }

        #endregion

        public uint GetSpawnNetId()
        {
            return SpawnNetId;
        }

        public void SetSpawnNetId(uint netId)
        {
            SpawnNetId = netId;
        }

        public bool IsNeedSpawnObject(uint netId)
        {
            return SpawnNetId == netId;
        }

        public virtual Type GetCustomDataType()
        {
            return typeof (T);
        }
    }
}
