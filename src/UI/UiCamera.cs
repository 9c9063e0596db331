/*
 * Lets other code find the camera on this object by sending a request command on the main stream.
 * It falls back to Camera.main when no enabled instance answers.
 */
using System;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx;

namespace UI
{
    [RequireComponent(typeof(Camera))]
    public class UiCamera : MonoBehaviour
    {
        public const string EVENT_GET_UI_CAMERA = "UiCamera.EventGetUiCamera";
        
        private CompositeDisposable _subscriptions;
        private Camera _camera;
        
        private void OnEnable() {
            _subscriptions = new CompositeDisposable();
            // The subscription exists only while the component is enabled, so disabled instances
            // do not answer requests.
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Action<Camera>>(EVENT_GET_UI_CAMERA, OnEventGetUiCamera));
            _camera = GetComponent<Camera>();
        }

        private void OnEventGetUiCamera(Action<Camera> callback) {
            callback(_camera);
        }

        private void OnDisable() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public static Camera GetUiCamera() {
            var camera = Camera.main;
            // The result is read right after OnNext returns, so only callbacks run during that
            // call change it. A null reply keeps the earlier value.
            CommandsStreams.Main.OnNext<Action<Camera>>(EVENT_GET_UI_CAMERA, uiCamera => {
                if (uiCamera != null) {
                    camera = uiCamera;
                }
                
            });
            return camera;
        }
    }
}
