/*
 * Shares one full-resolution pooled texture through the set-texture event. Each event creates the
 * texture if needed, makes it the camera's effects target, shows it in the given image and
 * remembers the camera. On destroy, it detaches each remembered camera whose targetTexture is this
 * texture, returns the texture to the pool and disposes the subscription.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common;
using ImageEffects;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.GameOver
{
    public class GameOverRender : MonoBehaviour
    {
        public const string EVENT_SET_BLAKE_TEXTURE = "GameOverRender.setBlake";

        private CompositeDisposable _subscriptions;

        private RenderTexture _blakeTexture;

        private List<Camera> _cameras = new List<Camera>();

        public void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Camera, RawImage>(EVENT_SET_BLAKE_TEXTURE, SetBlakeTexture)
            };
        }

        public void OnDestroy()
        {
            DestroyTexture(ref _blakeTexture);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void SetBlakeTexture(Camera camera, RawImage image)
        {
            // The texture is created once and then reused, so every camera sent here renders into
            // the same texture.
            if (_blakeTexture == null)
            {
                var fullSize = QualitySettingsController.GetResolution(true);
                _blakeTexture = Singleton<TexturesPool>.Instance.GetTexture(fullSize);
            }
            camera.GetComponent<CameraWithEffects>().CustomTarget = _blakeTexture;
            image.texture = _blakeTexture;
            // Cameras are kept for the detach step in DestroyTexture; a camera sent twice is
            // listed twice.
            _cameras.Add(camera);
        }

        private void DestroyTexture(ref RenderTexture texture)
        {
            if (texture != null)
            {
                for (var i = 0; i < _cameras.Count; i++)
                {
                    var cam = _cameras[i];
                    if (cam != null && cam.targetTexture == texture)
                    {
                        cam.targetTexture = null;
                    }
                }
                Singleton<TexturesPool>.Instance.Release(ref _blakeTexture);
            }
        }
    }
}
