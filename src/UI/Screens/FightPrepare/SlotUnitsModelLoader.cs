/*
 * Shows the unit chosen for a slot as a group of models: the loaded model plus pooled copies, one
 * per place in a container that matches the unit's Size. While enabled, it listens for slot unit
 * changes. A null unit destroys the model; otherwise ShowModel loads the unit prefab and OnLoaded
 * arranges the copies. The pools are recreated on each enable and cleared on disable.
 */
using Assets.Scripts.Common;
using UI.Polygon.Platz;
using Yarx;
using Yarx.Subjects;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class SlotUnitsModelLoader : BotModelLoader
    {
        [SerializeField]
        private List<GameObject> _defaultContainers;

        private CompositeDisposable _subscriptions;

        private Camera _camera;
        private FlatUnitInfo _info;
        private ObjectPool<int> _unitPool;
        private ObjectPool<string> _containersPool;
        private GameObject _currentModel;

        protected override void OnEnable()
        {
            _unitPool = new ObjectPool<int>();
            _containersPool = new ObjectPool<string>();
            _info = null;
            
            base.OnEnable();
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<FlatUnitInfo>(PlatzSlotUnitScreen.EVENT_SLOT_UNIT_SET, OnUnitChanged)
            };

            if (_camera == null)
            {
                // The camera is looked up only on the first enable and kept afterwards.
                _camera = FindObjectOfType<ScreenModelView>().Camera;
            }

            if (_currentModel != null)
            {
                _currentModel.SetActive(false);
            }
        }

        private void OnUnitChanged(FlatUnitInfo info)
        {
            // Pooled instances are hidden when the unit is cleared or its base unit changes, so
            // copies of the previous unit are not left visible; a repeat of the same base unit
            // keeps them.
            if (info == null || (_info != null && _info.BaseUnit.Id != info.BaseUnit.Id))
            {
                _unitPool.HideInstances();
                _containersPool.HideInstances();
            }

            _info = info;

            if (info == null)
            {
                DestroyModel();
                return;
            }
            ShowModel(info.BaseUnit.UnitId, info.BaseUnit.PrefabPath.Unit);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _subscriptions.DisposeAndSetNull();
            _unitPool.Clear();
            _containersPool.Clear();

            if (_currentModel != null)
            {
                _currentModel.SetActive(false);
            }

            DestroyModel();
        }

        protected override void OnLoaded(GameObject model)
        {
            // A Size larger than the number of default containers returns before anything is
            // arranged, and the model is not recorded as current.
            if (_defaultContainers.Count < _info.Size)
            {
                return;
            }

            _currentModel = model;
            _unitPool.HideInstances();
            _containersPool.HideInstances();

            // Every child, including containers left from earlier units, is deactivated before the
            // chosen container is taken from the pool.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            // Size is 1-based, so Size 3 uses index 2; a non-empty unit-specific placeholder path
            // at that index replaces the default only if it loads.
            var placeholderPath = _defaultContainers[_info.Size - 1];
            var paths = _info.BaseUnit.PrefabPath.Placeholders;
            if (paths.Count >= _info.Size && paths[_info.Size - 1].IsNonEmpty())
            {
                placeholderPath = Resources.Load<GameObject>(paths[_info.Size - 1]) ?? placeholderPath;
            }

            var containerGameObject = _containersPool.Get(placeholderPath.name, placeholderPath);
            containerGameObject.transform.parent = transform;
            containerGameObject.transform.localPosition = Vector3.zero;
            var places = containerGameObject.GetComponentsInChildren<SlotUnitPlace>();

            var isLeader = true;
            var count = _info.Size;
            foreach (var place in places)
            {
                // The first place holds the loaded model itself, and later places get pooled
                // instances keyed by the base unit Id and built from that model.
                var item = isLeader ? model : _unitPool.Get(_info.BaseUnit.Id, model);
                item.transform.parent = place.transform;
                item.transform.localPosition = Vector3.zero;
                item.transform.localRotation = Quaternion.identity;
                item.transform.localScale = Vector3.one;
                item.SetActive(true);

                var animator = item.GetComponent<Animator>();
                if (animator != null)
                {
                    // Each copy starts the loop at a random normalized time between 0 and 10, so
                    // the copies do not animate in step.
                    animator.Play(place.AnimationName, -1, Random.Range(0, 10f));
                }

                isLeader = false;

                // Stops after Size places; a container with fewer places fills all of them.
                if (--count == 0)
                {
                    break;
                }
            }
        }
    }
}
