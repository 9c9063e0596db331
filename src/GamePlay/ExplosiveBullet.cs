/*
 * Holds the inspector settings for a bullet that carries a grenade, and builds GrenadeData for its
 * explosion from the storage entry selected by GrenadeId. Awake reserves pooled instances of the
 * grenade prefab ahead of use. GetDefaultTargetPosition picks a landing point a fixed distance
 * along an aim ray and drops it onto the terrain.
 */
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using UnityEngine.Networking;

namespace GamePlay
{
    [RequireComponent(typeof(Bullet))]
    public class ExplosiveBullet : MonoBehaviour
    {
        [Tools.ShowStorageSelect(Tools.ShowStorageSelect.CollectionE.Grenades)]
        public int GrenadeId;

        [SerializeField]
        private GameObject _grenadePrefab;
        [SerializeField]
        private bool _enableBulletDamage;
        [SerializeField]
        private bool _explodeOnKill;

        [Header("Immediate Grenade Settings")]
        [SerializeField]
        private bool _spawnGrenadeImmediatelly;
        [SerializeField]
        private float _defaultDistance = 10;
        [SerializeField]
        private float _range = 2;
        [SerializeField]
        private float _flightDuration = 1;
        [SerializeField]
        private float _flightHeight = 1;

        public GameObject GrenadePrefab { get { return _grenadePrefab; } }
        public bool EnableBulletDamage { get { return _enableBulletDamage; } }
        public bool SpawnGrenadeImmediatelly { get { return _spawnGrenadeImmediatelly; } }
        public float DefaultDistance { get { return _defaultDistance; } }
        public float Range { get { return _range; } }
        public float FlightDuration { get { return _flightDuration; } }
        public float FlightHeight { get { return _flightHeight; } }
        public bool ExplodeOnKill { get { return _explodeOnKill; } }

        private void Awake()
        {
            if (_grenadePrefab != null)
                Singleton<SharedPool>.Instance.Reserve(_grenadePrefab, 1);

            // On non-server instances, the effect prefab named by the storage item is loaded from
            // Resources and reserved in the pool as well.
            if (!NetworkServer.active)
            {
                ServerData.Item grenade_item = this.GetGrenadeItem();
                if (grenade_item != null && grenade_item.Prefab != null)
                {
                    GameObject prefab = Resources.Load<GameObject>(grenade_item.Prefab);
                    if (prefab != null)
                        Singleton<SharedPool>.Instance.Reserve(prefab, 1);
                }
            }
        }

        public GrenadeData GetGrenadeData(Vector3 position, int damage)
        {
            ServerData.Item storageItem = this.GetGrenadeItem();
            var props = storageItem.TypeAsBattle().PropertiesAsGrenade();
            // The whole damage goes to exactly one of the two damage arguments. With damage 50 and
            // DamageDuration 3, the first is 0 and the second 50. With DamageDuration 0, the first
            // is 50 and the second 0.
            int dot = props.DamageDuration > 0 ? 0 : damage;
            int direct = damage - dot;

            GrenadeData grenade = new GrenadeData(GrenadeId, position, dot, direct, 0, props.EnemyTimer, props.Height, props.Radius, false)
            {
                EffectPath = storageItem.Prefab
            };
            return grenade;
        }

        private ServerData.Item GetGrenadeItem()
        {
            // GrenadeId must name an item in storage, because GetGrenadeData uses the result
            // without a null check.
            return ServerData.Storage.GetStorage().Items[this.GrenadeId];
        }

        public Vector3 GetDefaultTargetPosition(Ray targetRay)
        {
            // With origin (0,1,0), direction (0,0,1) and DefaultDistance 10, the point (0,1,10) is
            // passed to RangeByXZ with Range.
            Vector3 target = (targetRay.origin + targetRay.direction * this.DefaultDistance).RangeByXZ(this.Range);

            Ray ray = new Ray(target, Vector3.down);
            // The downward cast reaches at most 10 units. If it hits nothing, the point is
            // returned without being moved onto the terrain.
            RaycastHit? hit = TerrainContainer.RayCastInTerrain(ray, 10.0f);
            if (hit.HasValue)
                target = hit.Value.point;

            return target;
        }
    }
}
