/*
 * Creates, places and destroys the marker objects shown on a globe. Each public AddPoint overload
 * picks a prefab from the PointPrefabs tables (by point type, by terror complexity or by mine
 * money code) and passes it to the shared private AddPoint. That method spawns the prefab under
 * _pointsRoot, initializes it with the storage point, and turns it to the point's Rotation angles.
 * During the turn it holds _pointsRoot at identity, so the angles are applied in the globe's own
 * frame. The prefab tables are built from inspector lists, and their lookup dictionaries are
 * filled by Unity's deserialization callback.
 */
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide;
using UnityEngine;
using TypesE = ServerData.GlobePoints.TypeE;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
    public class GlobeView : MonoBehaviour
    {
        /// <summary>
        /// Inspector-configured prefab tables; their lookup dictionaries exist only after
        /// OnAfterDeserialize has run.
        /// </summary>
        [SerializeField]
        private PointPrefabs _pointPrefabs;

        /// <summary>
        /// Parent of every spawned point. AddPoint briefly sets its rotation to identity and then
        /// restores it.
        /// </summary>
        [SerializeField]
        private Transform _pointsRoot;

        // public API ////////////////////////////////////////////////////////// 

        public GlobePoint AddPoint(GlobePoints storagePoint, TypesE type)
        {
            GameObject prefab = _pointPrefabs.Get(type);
            GlobePoint result = AddPoint(prefab, storagePoint);
            return result;
        }

        /// <summary>
        /// A null terror is allowed and yields the terror table's default prefab.
        /// </summary>
        public GlobePoint AddPoint(GlobePoints storagePoint, Terror terror)
        {
            GameObject prefab = _pointPrefabs.Get(terror);
            GlobePoint result = AddPoint(prefab, storagePoint);
            return result;
        }

        /// <summary>
        /// The prefab is chosen by the mine's MoneyCode. A code with no entry yields a null prefab.
        /// </summary>
        public GlobePoint AddPoint(GlobePoints storagePoint, UserInfoComponents.MineInfo mineInfo)
        {
            GameObject prefab = _pointPrefabs.Get(mineInfo);
            GlobePoint result = AddPoint(prefab, storagePoint);
            return result;
        }

        public void RemovePoint(GlobePoint globePoint)
        {
            GameObject globePointObject = globePoint.gameObject;
            // Destroying the whole GameObject removes the point and all its components. Unity
            // finishes the destruction at the end of the frame, not immediately.
            Object.Destroy(globePointObject);
        }

        // private methods ///////////////////////////////////////////////////// 

        private GlobePoint AddPoint(GameObject prefab, GlobePoints storagePoint)
        {
            // Passing false keeps the prefab's local position, rotation and scale relative to
            // _pointsRoot instead of its world placement.
            GameObject newPoint = Object.Instantiate(prefab, _pointsRoot, false);
            GlobePoint result = newPoint.GetComponent<GlobePoint>();
            result.Init(storagePoint);

            // use rotation local to the globe for coordinate transformation
            Quaternion rotationCache = _pointsRoot.rotation;
            // With the root at identity, world-space turns in RotateInverse equal turns in the
            // globe's local frame. The point then keeps that local rotation once the root's real
            // rotation is put back.
            _pointsRoot.rotation = Quaternion.identity;

            RotateInverse(newPoint.transform, result.Rotation);

            // restore original rotation for global point
            _pointsRoot.rotation = rotationCache;

            return result;
        }

        private void RotateInverse(Transform rotated, Vector2 rotation)
        {
            // The point starts from its parent's orientation, which is identity at this moment. It
            // is turned by y degrees about world left, then x degrees about world up.
            // GlobeWidgetRotationController.Rotate applies the negated angles in the opposite
            // order to bring such a point to the front.
            rotated.rotation = rotated.parent.rotation;
            rotated.Rotate(Vector3.left, rotation.y, Space.World);
            rotated.Rotate(Vector3.up, rotation.x, Space.World);
        }

        // types /////////////////////////////////////////////////////////////

        [System.Serializable]
        private sealed class PointPrefabs : ISerializationCallbackReceiver
        {
            [SerializeField]
            private CommonPointItems _commonPointItems;

            [SerializeField]
            private TerrorPointItems _terrorPointItems;

            [SerializeField]
            private MinePointItems _minePointItems;
            
            [SerializeField]
            private BaseDefenceItems _baseDefencePointItems;

            // public API ////////////////////////////////////////////////////// 

            public GameObject Get(TypesE type)
            {
                switch (type)
                {
                    case TypesE.enemyBase:
                        // Enemy bases use only the base-defence default prefab. Their entry list
                        // is never read.
                        return _baseDefencePointItems.DefaultPrefab;
                    default:
                        // Any other type is looked up in the common table. That table has no
                        // default, so a type with no entry yields null.
                        return _commonPointItems[type];
                }
            }

            public GameObject Get(Terror terror)
            {
                // A known terror is keyed by its complexity. A complexity with no entry falls back
                // to the same default used for a null terror.
                return terror == null ?
                    _terrorPointItems.DefaultPrefab :
                    _terrorPointItems[terror.Type.Complexity];
            }

            public GameObject Get(UserInfoComponents.MineInfo mineInfo)
            {
                return _minePointItems[mineInfo.MoneyCode];
            }

            // ISerializationCallbackReceiver implementation /////////////////// 

            public void OnBeforeSerialize() {}

            /// <summary>
            /// Unity calls this after filling the serialized lists. The lists are turned into
            /// dictionaries here so later Get calls do keyed lookups. The base-defence table is not
            /// included because only its DefaultPrefab is read.
            /// </summary>
            public void OnAfterDeserialize()
            {
                _commonPointItems.Initialize();
                _terrorPointItems.Initialize();
                _minePointItems.Initialize();
            }

            // types ///////////////////////////////////////////////////////////
            
            [System.Serializable]
            private sealed class CommonPointItems : PointItems<TypesE, EnumPointItem> {}

            [System.Serializable]
            private sealed class TerrorPointItems : PointItems<int, IntPointItem>
            {
                public override GameObject DefaultPrefab => _defaultPrefab;

                [SerializeField]
                private GameObject _defaultPrefab;
            }

            [System.Serializable]
            private sealed class MinePointItems : PointItems<int, IntPointItem> {}
            
            [System.Serializable]
            private sealed class BaseDefenceItems : PointItems<int, IntPointItem>
            {
                public override GameObject DefaultPrefab => _defaultPrefab;

                [SerializeField]
                private GameObject _defaultPrefab;
            }

            [System.Serializable]
            private class PointItem<T>
            {
                public T Key;
                public GameObject Prefab;
            }

            [System.Serializable]
            private sealed class IntPointItem : PointItem<int> {}

            [System.Serializable]
            private sealed class EnumPointItem : PointItem<TypesE> {}

            [System.Serializable]
            private abstract class PointItems<T, U>
                where U : PointItem<T>
            {
                /// <summary>
                /// Subclasses without their own default return null for keys that are not found.
                /// </summary>
                public virtual GameObject DefaultPrefab => null;

                public GameObject this[T index]
                {
                    get
                    {
                        GameObject result;
                        // A key missing from the table returns DefaultPrefab rather than throwing.
                        return _prefabs.TryGetValue(index, out result) ?
                            result :
                            DefaultPrefab;
                    }
                }

                [SerializeField]
                private List<U> _items;

                /// <summary>
                /// Built by Initialize and not serialized. It stays null if the serialized list was
                /// null.
                /// </summary>
                private Dictionary<T, GameObject> _prefabs;

                // public API ////////////////////////////////////////////////////// 

                public void Initialize()
                {
                    if (_items == null) { return; }
                    // Distinct keeps the first item for each key, so duplicate inspector entries
                    // cannot make ToDictionary throw. For example, keys 2, 5, 2 keep the first 2
                    // and the 5.
                    _prefabs = _items.Distinct(new Comparer()).ToDictionary(i => i.Key, i => i.Prefab);
                }

                private sealed class Comparer : IEqualityComparer<U>
                {
                    /// <summary>
                    /// Items are equal when their keys are equal; the prefab is ignored. This gives
                    /// Distinct its per-key grouping.
                    /// </summary>
                    public bool Equals(U x, U y) { return x.Key.Equals(y.Key); }
                    public int GetHashCode(U obj) { return obj.Key.GetHashCode(); }
                }
            }
        }
    }
}
