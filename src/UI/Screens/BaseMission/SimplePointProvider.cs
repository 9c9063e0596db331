/*
 * Globe point provider that hands back the one prefab given at construction for every point,
 * whatever point is passed in.
 */
using ServerSide;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class SimplePointProvider<T> : IGlobePointProvider<T> where T : IInitializablePoint<T>, new()
    {
        private readonly GameObject _prefab;

        public SimplePointProvider(GameObject prefab)
        {
            _prefab = prefab;
        }

        public GameObject GetGlobePointPrefab(T userPoint)
        {
            return _prefab;
        }
    }
}
