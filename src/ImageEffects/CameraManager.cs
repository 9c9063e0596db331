/*
 * Owns the scene's camera groups and switches between a common camera and a polygon camera. On
 * Awake it subscribes to command-stream events and then initializes every group, flagging only the
 * last group in the array as last. A quality-settings update runs that initialization again, and a
 * base-scene change toggles which camera's object is active. Other code gets the polygon camera by
 * sending EVENT_GET_POLYGON_CAMERA with a callback. OnDestroy disposes the subscriptions and
 * releases each group's texture.
 */
using System;
using JetBrains.Annotations;
using static UI.BottomConroller;
using UnityEngine;
using Yarx;

namespace ImageEffects
{
    public class CameraManager : MonoBehaviour
    {
        public const string EVENT_GET_POLYGON_CAMERA = "CameraManager.EventGetPolygonCamera";

        [SerializeField, UsedImplicitly]
        private CamerasGroup[] _cameras;
        [SerializeField, UsedImplicitly]
        private Camera _commonCamera;
        [SerializeField, UsedImplicitly]
        private Camera _polygonCamera;

        private CompositeDisposable _subscriptions;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("QualitySettingsController.updateQualitySettings", OnQualityUpdated),
                CommandsStreams.Main.Subscribe<Action<Camera>>(EVENT_GET_POLYGON_CAMERA, OnEventGetPolygonCamera),
                CommandsStreams.Main.Subscribe<BaseSceneType, BaseSceneType>("BottomConroller.BaseSceneLoaded", OnBaseSceneChanged)
            };

            InitializeCameras();
        }

        private void OnEventGetPolygonCamera(Action<Camera> callback)
        {
            callback.Invoke(_polygonCamera);
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
            for (int i = 0; i < _cameras.Length; ++i)
            {
                _cameras[i].Destroy();
            }
        }

        private void InitializeCameras()
        {
            for (int i = 0; i < _cameras.Length; ++i)
            {
                CamerasGroup cameraGroup = _cameras[i];
                // Running this again on a quality update lets groups that need a shared texture
                // replace it at the resolution now reported by the quality settings.
                cameraGroup.Initialize(isLastGroup: i == _cameras.Length - 1);
            }
        }

        private void OnQualityUpdated()
        {
            InitializeCameras();
        }

        private void OnBaseSceneChanged(BaseSceneType previous, BaseSceneType actual)
        {
            // Entering the polygon scene activates the polygon camera, and leaving it brings back
            // the common camera; a change between two other scene types leaves both cameras as
            // they are.
            if (actual == BaseSceneType.Polygon)
            {
                SwitchCameras(false);
            }
            else if (previous == BaseSceneType.Polygon)
            {
                SwitchCameras(true);
            }
        }

        private void SwitchCameras(bool enable)
        {
            _commonCamera.gameObject.SetActive(enable);
            _polygonCamera.gameObject.SetActive(!enable);
        }
    }
}
