/*
 * Keeps one DronePath per mine GlobePoint, each starting at the base point given to Initialize and
 * drawn with a LineRenderer taken from a pool that Awake builds from the prefab renderer.
 * Initialize must run before GetPath, because paths are built from the stored base point;
 * IsInitialized only reports whether a base has been set.
 */
using System;
using System.Collections.Generic;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    [Serializable]
    public class DronePathsContainer : MonoBehaviour
    {
        [SerializeField] private LineRenderer _dronePathLineRenderer;
        public bool IsInitialized => _basePoint != null;
        [SerializeField] private AnimationCurve _pathHeight;
        [SerializeField] private float _globeRadius = 3.2f;
        [SerializeField] private int _countPointsOnLongestPath = 62;

        private MonoBehaviourPool<LineRenderer> _lineRenderersPool;
        private GlobePoint _basePoint;
        private readonly Dictionary<GlobePoint, DronePath> _pathByGlobePoint = new Dictionary<GlobePoint, DronePath>();

        public void Initialize(GlobePoint basePoint)
        {
            _basePoint = basePoint;
        }

        private void Awake()
        {
            _lineRenderersPool = new MonoBehaviourPool<LineRenderer>(_dronePathLineRenderer, transform, 4);
        }

        private LineRenderer TakeLineRenderer(GlobePoint minePoint)
        {
            var lineRenderer = _lineRenderersPool.Take();
            lineRenderer.gameObject.name = "Path to : " + minePoint.name;
            return lineRenderer;
        }

        public DronePath GetPath(GlobePoint minePoint)
        {
            // A path is built once per mine and then reused; a later Initialize with another base
            // does not rebuild paths that are already cached.
            if (!_pathByGlobePoint.ContainsKey(minePoint))
            {
                var lineRenderer = TakeLineRenderer(minePoint);
                _pathByGlobePoint[minePoint] = new DronePath(lineRenderer, _basePoint, minePoint, _globeRadius,
                    _countPointsOnLongestPath, _pathHeight);
            }
            return _pathByGlobePoint[minePoint];
        }

        public void ReleasePath(DronePath path)
        {
            _lineRenderersPool.Release(path.LineRenderer);
            // Removing the entry makes the next GetPath for this mine build a fresh path with a
            // newly pooled renderer.
            _pathByGlobePoint.Remove(path.MinePoint);
        }
    }
}
