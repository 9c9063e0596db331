/*
 * Marks a set of colliders as terrain and finds the first raycast hit belonging to any enabled
 * container. Each enabled container answers EVENT_GET on CommandsStreams.Main by passing itself to
 * the caller. RayCastInTerrain uses that to test each hit's GameObject against the containers'
 * sets.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Collider = UnityEngine.Collider;
using System.Collections.Generic;
using GamePlay;
using Yarx;

namespace Network {
    public class TerrainContainer : MonoBehaviour {
        const int MAX_HITS_BUFFER_SIZE = 6;
        public const string EVENT_GET = "TerrainContainer.get";
        public List<Collider> TerrainObjects = new List<Collider>();
        private HashSet<GameObject> _terrainObjects;
        CompositeDisposable _subscriptions;
        /// <summary>
        /// Shared static buffer; RaycastNonAlloc reports at most six hits, and any beyond that are
        /// not seen.
        /// </summary>
        static readonly RaycastHit[] _hitsBuffer = new RaycastHit[MAX_HITS_BUFFER_SIZE];

        /// <summary>
        /// Initialize may already have run from outside before Awake; the null check keeps that
        /// set.
        /// </summary>
        void Awake() {
            if (_terrainObjects == null) {
                Initialize();
            }
        }
        void OnEnable() {
            _subscriptions = new CompositeDisposable {
                CommandsStreams.Main.Subscribe<Action<TerrainContainer>>(EVENT_GET, GetTerrainContainer),
            };
        }
        void OnDisable() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void OnDestroy(){
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void GetTerrainContainer(Action<TerrainContainer> setter) {
            setter(this);
        }


        public void Initialize() {
            _terrainObjects = new HashSet<GameObject>();

            for (int i = 0; i < TerrainObjects.Count; i++) {
                var terrainObject = TerrainObjects[i];
                if (terrainObject == null) continue;

                _terrainObjects.Add(terrainObject.gameObject);
            }
        }

        /// <summary>
        /// Returns false until Initialize has built the set.
        /// </summary>
        public bool Contains(GameObject possibleTerrain) {
            if (_terrainObjects == null) {
                return false;
            }
            return _terrainObjects.Contains(possibleTerrain);
        }

        public static RaycastHit? RayCastInTerrain(Ray ray, float maxDistance) {

            var hitsCount = Physics.RaycastNonAlloc(ray, _hitsBuffer, maxDistance);
            // Orders only the first hitsCount entries with Utils.Less, so hits are tested in that
            // order.
            Utils.InsertionSort(_hitsBuffer, hitsCount, Utils.Less);
            RaycastHit? outHit = null;
            for (int i = 0; i < hitsCount; i++) {
                var hit = _hitsBuffer[i];
                if (hit.collider == null) continue;
                // Every enabled container receives the request, and outHit is set if any contains
                // the collider's GameObject. With no container subscribed, no hit matches and the
                // method returns null.
                CommandsStreams.Main.OnNext<Action<TerrainContainer>>(EVENT_GET, terrainContainer => {
                    if (terrainContainer.Contains(hit.collider.gameObject)) {
                        outHit = hit;
                    }
                });
                if (outHit != null) {
                    return outHit;
                }
            }
            return null;
        }

    }
}
