/*
 * Declares spawn and unspawn hooks in separate client and server versions. The server versions
 * also receive the Game. The object also exposes its GameObject, asset id, net id and string-keyed
 * typed settings. It returns custom BaseData together with a Type describing that data.
 */
using UnityEngine;

namespace Network
{
    public interface ISpawnable
    {
        /// <summary>
        /// On the client, the spawnable argument comes before the data; OnSpawnOnServer takes the
        /// data before the spawnable.
        /// </summary>
        void OnSpawnOnClient(ISpawnable spawnable, SpawnData data);

        void OnSpawnOnServer(Game game, SpawnData data, ISpawnable spawnable);

        void OnUnspawnOnClient(ISpawnable spawnable, UnspawnData data);

        void OnUnspawnOnServer(Game game, UnspawnData data);

        BaseData GetCustomData();

        GameObject GetGameObject();

        uint GetAssetId();

        T GetSetting<T>(string key);

        void SetSetting<T>(string key, T value);

        /// <summary>
        /// GetSpawnNetId and SetSpawnNetId form a get/set pair for one uint net id.
        /// </summary>
        uint GetSpawnNetId();

        void SetSpawnNetId(uint netId);

        bool IsNeedSpawnObject(uint netId);

        System.Type GetCustomDataType();
    }
}
