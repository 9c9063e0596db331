/*
 * Wraps one InstancePool in a singleton, so callers reserve, fetch and count pooled copies of
 * prefabs through a single shared store. Instances flagged as effects are warmed through their
 * FxCacheObserver when reserved and initialised when handed out by GetEffect. The pool is emptied
 * when the singleton is destroyed.
 */
using UnityEngine;
using ServerSide.Time;

namespace GamePlay
{
    public class SharedPool : Singleton<SharedPool>
    {

        InstancePool _pool = new InstancePool();

        GameObject _emptyPrefab;

        public void ReserveWithLimit(GameObject prefab, int count, int limit, bool isEffect = false)
        {
            // Tops the pool up without passing the limit: with limit 10, 7 instances already
            // counted and count 5, only 3 are made; if the pool already holds more than limit, the
            // count goes negative and Reserve makes none.
            count = Mathf.Min(count, limit - Count(prefab, true));
            Reserve(prefab, count, isEffect);
        }

        public void ReserveWithLimit(GameObject prefab, int limit, bool isEffect = false)
        {
            ReserveWithLimit(prefab, limit, limit, isEffect);
        }

        public void Reserve(GameObject prefab, int count = 1, bool isEffect = false)
        {
            for (int i = 0; i < count; ++i)
            {
                var instance = _pool.Create(prefab);
                if (isEffect)
                {
                    Assets.Scripts.Common.Utils.GetComponentAlways<FxCacheObserver>(instance).Heat();
                }
            }
        }

        public int Count(GameObject prefab, bool all = false)
        {
            return _pool.Count(prefab, all);
        }

        public GameObject Get(GameObject prefab)
        {
            return _pool.Get(prefab);
        }

        public T Get<T>(GameObject prefab) where T : Component
        {
            return _pool.Get<T>(prefab);
        }

        public GameObject GetEmptyObject()
        {
            // Unity's overloaded null check also makes a new template if the old one was
            // destroyed.
            if (_emptyPrefab == null)
            {
                _emptyPrefab = new GameObject();
            }

            return Get(_emptyPrefab);
        }

        public void Clear()
        {
            _pool.Clear();
        }

        public GameObject GetEffect(GameObject prefab)
        {
            GameObject effect = this.Get(prefab);
            effect.SetActiveRecursively(true);
            Assets.Scripts.Common.Utils.GetComponentAlways<FxCacheObserver>(effect).Init();

            return effect;
        }

        protected override void OnDestroy()
        {
            Clear();
            base.OnDestroy();
        }
    }
}
