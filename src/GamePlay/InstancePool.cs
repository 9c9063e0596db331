using System.Collections.Generic;
using UnityEngine;

namespace GamePlay
{
    /// <summary>
    /// Instances of prefabs kept for reuse. An instance is free while its GameObject is inactive:
    /// Get hands out a free one, or a new one when none is free, and activates it; whoever uses
    /// it deactivates it to give it back.
    /// </summary>
    public class InstancePool
    {
        private readonly Dictionary<GameObject, List<GameObject>> _instances = new Dictionary<GameObject, List<GameObject>>();

        /// <summary>
        /// Adds a new, inactive instance of the prefab to the pool.
        /// </summary>
        public GameObject Create(GameObject prefab)
        {
            var instance = Object.Instantiate(prefab);
            instance.SetActive(false);
            GetInstances(prefab).Add(instance);
            return instance;
        }

        public GameObject Get(GameObject prefab)
        {
            var instances = GetInstances(prefab);
            instances.RemoveAll(item => item == null);

            var instance = instances.Find(item => !item.activeSelf) ?? Create(prefab);
            instance.SetActive(true);
            return instance;
        }

        public T Get<T>(GameObject prefab) where T : Component
        {
            return Get(prefab).GetComponent<T>();
        }

        /// <summary>
        /// Free instances of the prefab, or all of them when all is set.
        /// </summary>
        public int Count(GameObject prefab, bool all = false)
        {
            List<GameObject> instances;
            if (!_instances.TryGetValue(prefab, out instances))
            {
                return 0;
            }
            return all ? instances.Count : instances.FindAll(item => item != null && !item.activeSelf).Count;
        }

        public void Clear()
        {
            foreach (var instances in _instances.Values)
            {
                foreach (var instance in instances)
                {
                    if (instance != null)
                    {
                        Object.Destroy(instance);
                    }
                }
            }
            _instances.Clear();
        }

        private List<GameObject> GetInstances(GameObject prefab)
        {
            List<GameObject> instances;
            if (!_instances.TryGetValue(prefab, out instances))
            {
                instances = new List<GameObject>();
                _instances.Add(prefab, instances);
            }
            return instances;
        }
    }
}
