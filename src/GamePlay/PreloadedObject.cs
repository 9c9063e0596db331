/*
 * Describes one prefab to instantiate for a particular local game type. Preload filters by type
 * and starts an asynchronous load, and the callback instantiates the prefab under the configured
 * parent and hands the accept data to a receiver component on its root.
 */
using System;
using Assets.Scripts.Common;
using Network;
using ResourceManagment;
using Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace GamePlay
{
    [Serializable]
    public class PreloadedObject
    {
        [SerializeField] private LocalGameType _localGameType = default;
        [SerializeField, PrefabSelector] string _prefabPath = default;

        [SerializeField] private Transform _parent;
        [SerializeField] int _siblingIndex = -1;

        public void Preload(LocalGameType gameType, AcceptData data)
        {
            // An entry whose configured type differs from the requested one does nothing.
            if (_localGameType == gameType)
            {
                var actualPathInResources = Utils.GetResourcesPath(_prefabPath);
                ResourceManager.LoadAsync(actualPathInResources, prefab => OnPrefabLoaded(prefab, data));
            }
        }

        private void OnPrefabLoaded(GameObject prefab, AcceptData data)
        {
            // A failed load is ignored and nothing is created.
            if (prefab == null)
            {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, _parent);
            // The default of -1 leaves the instance where Instantiate placed it among its
            // siblings.
            if (_siblingIndex >= 0)
            {
                instance.transform.SetSiblingIndex(_siblingIndex);
            }

            // Only the root object is searched, so receivers on children are not called.
            var acceptDataReceiver = instance.GetComponent<IAcceptDataReceiver>();
            if (acceptDataReceiver != null)
            {
                acceptDataReceiver.OnAcceptData(data);
            }
        }
    }
}
