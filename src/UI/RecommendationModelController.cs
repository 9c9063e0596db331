/*
 * Drives the 3D model shown for mission recommendations. While enabled it listens for equipment
 * recommendations and hands itself to any sender of a get request with a setter. An ally
 * recommendation shows the companion spot. Any other recommendation moves the player model to its
 * spot and loads the recommended weapon. If the weapon loader component is not there yet, loading
 * waits for the model-loaded event, and IsModelLoaded reports when the model is ready.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using GamePlay;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using static UI.Screens.BaseMission.RecommendationView;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    public class RecommendationModelController : ScreenModelController
    {
        public const string EVENT_GET = "RecommendationModelController.Get";
        
        [SerializeField] private GameObject _blakeGameObject;
        [SerializeField] private GameObject _blakePosition;

        [SerializeField] private GameObject _companionPosition;
        
        private CompositeDisposable _subscriptions;
        private IDisposable _subscriptionOnModelLoading;
        private WeaponInfo _usedWeapon;

        public UnityBehavior<bool> IsModelLoaded { get; private set; }

        protected override void InitializeCameraSettings()
        {
            var screenModelWeaponLoader = _blakeGameObject.GetComponentInChildren<ScreenModelWeaponLoader>(true);

            // Starts true only if a ScreenModelWeaponLoader already exists under the model;
            // otherwise OnPlayerModelLoaded pushes true later.
            IsModelLoaded = new UnityBehavior<bool>(screenModelWeaponLoader != null);
            
            ApplyCameraSettings(_defaultSettings);
        }
        
        
        private void OnEnable()
        {
            // Disposing first keeps a repeated enable from leaving a second set of handlers alive.
            Utils.DisposeAndSetNull(ref _subscriptions);

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("RecommendationView.ShowEquipmentRecommendation",
                    (EquipmentRecommendation _, List<WeaponInfo> __) => ShowEquipment(_, __)),
                
                CommandsStreams.Main.Subscribe(EVENT_GET, (Action<RecommendationModelController> _) => OnGetModelController(_))
            };
        }
        
        private void OnGetModelController(Action<RecommendationModelController> setter)
        {
            setter(this);
        }

        private void ShowEquipment(EquipmentRecommendation equipmentRecommendation, List<WeaponInfo> usedWeapons)
        {
            var isSwitchToAllyModel = equipmentRecommendation == EquipmentRecommendation.Ally;
            _companionPosition.SetActive(isSwitchToAllyModel);
            
            if (isSwitchToAllyModel == false)
            {
                // Passing false keeps the local transform, so the model takes its place under the
                // target spot; all child renderers are then switched on.
                _blakeGameObject.transform.SetParent(_blakePosition.transform, false);
                Utils.ForEachChild<Renderer>(_blakeGameObject, childRenderer => childRenderer.enabled = true);

                // SecondWeapon takes index 1 and every other non-ally recommendation takes index
                // 0, so usedWeapons must hold two entries for SecondWeapon.
                var isSecondWeapon = equipmentRecommendation == EquipmentRecommendation.SecondWeapon;
                var weaponIndex = isSecondWeapon ? 1 : 0;
                var weapon = usedWeapons[weaponIndex];

                _usedWeapon = weapon;
                
                LoadWeapon(_usedWeapon);
            }
        }
        
        private void LoadWeapon(WeaponInfo weaponInfo)
        {
            // Without a loader the load is deferred until a model-loaded event arrives, which
            // retries it with _usedWeapon.
            if (TryLoadWeapon(weaponInfo) == false)
            {
                _subscriptionOnModelLoading = CommandsStreams.Main
                    .Subscribe<GameObject>("PlayerModelLoader.playerModelLoaded", OnPlayerModelLoaded);
            }
        }

        private bool TryLoadWeapon(WeaponInfo weaponInfo)
        {
            var weapon = weaponInfo.Item;
            var screenModelWeaponLoader = _blakeGameObject.GetComponentInChildren<ScreenModelWeaponLoader>(true);
            
            if (screenModelWeaponLoader == null)
            {
                return false;
            }

            screenModelWeaponLoader.Initialize(weapon);
            return true;
        }
        
        private void OnPlayerModelLoaded(GameObject blake)
        {
            // Only a loaded model whose parent is this controller's model object counts; events
            // for other models are ignored.
            if (_blakeGameObject == blake.transform.parent.gameObject)
            {
                IsModelLoaded.OnNext(true);
                LoadWeapon(_usedWeapon);
                Utils.DisposeAndSetNull(ref _subscriptionOnModelLoading);
            }
        }
        
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            // Disabling also drops any pending wait for the model.
            Utils.DisposeAndSetNull(ref _subscriptionOnModelLoading);
        }
    }
}
