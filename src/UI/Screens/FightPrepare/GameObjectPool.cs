/*
 * Keeps reusable prefab instances grouped by a key and treats an inactive instance as free. Get
 * hands out the first free instance for the key, or instantiates a new one through Create.
 * HideInstances frees everything at once, and Clear destroys everything and forgets the keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class GameObjectPool<T>
    {
        /// <summary>
        /// Per key, every instance ever created; destroyed objects stay listed and are skipped.
        /// </summary>
        private readonly Dictionary<T, List<GameObject>> _instances = new Dictionary<T, List<GameObject>>();

        public GameObject Get(T id, GameObject prefab)
        {
            GameObject instance = null;

            if (_instances.ContainsKey(id))
            {
                foreach (GameObject item in _instances[id])
                {
                    // Unity's null check also catches destroyed objects, and active ones are in
                    // use.
                    if (item == null || item.activeSelf == true)
                        continue;

                    instance = item;
                    break;
                }
            }

            // The prefab is used only here: a free instance under the same key is returned even if
            // it came from another prefab.
            if (instance == null)
                instance = Create(id, prefab);

            instance.SetActive(true);
            return instance;
        }

        public void Clear()
        {
            foreach (var instances in _instances.Values)
            {
                foreach (var instance in instances)
                {
                    Object.Destroy(instance);
                }
            }

            _instances.Clear();
        }

        public GameObject Create(T id, GameObject prefab)
        {
            var instance = Object.Instantiate(prefab);
            AddInstance(id, instance);
            BattleManager.FixAudioSources(instance);
            // Created inactive, so a direct Create only pre-warms the pool; the instance stays
            // free until Get hands it out.
            instance.SetActive(false);
            return instance;
        }

        private void AddInstance(T id, GameObject instance)
        {
            if (_instances.ContainsKey(id))
                _instances[id].Add(instance);
            else
                _instances.Add(id, new List<GameObject> { instance });
        }

        /// <summary>
        /// Marks every pooled instance free at once. Destroyed entries are skipped here, as in
        /// Get.
        /// </summary>
        public void HideInstances()
        {
            foreach (var instances in _instances.Values)
            {
                foreach (var instance in instances)
                {
                    if (instance == null)
                        continue;

                    instance.SetActive(false);
                }
            }
        }
    }

}
