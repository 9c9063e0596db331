/*
 * Renders a blurred snapshot of a given camera's view into a UI image on request. For each request
 * it swaps in a fresh half-resolution pooled texture and copies the source camera's settings and
 * pose onto its own camera, excluding one layer. It hides every unit, renders into the texture,
 * blurs the texture in place and assigns it to the image. Then it shows the units again. Only the
 * latest texture is held.
 */
using Assets.Scripts.Common;
using Common;
using ImageEffects;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.GameOver
{
    [RequireComponent(typeof(Camera))]
    [RequireComponent(typeof(BlurEffect))]
    [RequireComponent(typeof(CameraWithEffects))]
    public class BlurRender : MonoBehaviour
    {
        public const string EVENT_COPY_SETTINGS_FROM_CAMERA_AND_BLUR = "BlurRender.setBackground";

        private CompositeDisposable _subscriptions;

        private Camera _camera;
        private BlurEffect _blur;
        private CameraWithEffects _cameraController;

        private RenderTexture _renderTexture;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            _blur = GetComponent<BlurEffect>();
            _cameraController = GetComponent<CameraWithEffects>();

            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Camera, int, RawImage>(EVENT_COPY_SETTINGS_FROM_CAMERA_AND_BLUR, SetBackground),
            };
        }

        /// <summary>
        /// Returns the last pooled texture. Earlier textures are released by later Blur calls.
        /// </summary>
        public void OnDestroy()
        {
            Singleton<TexturesPool>.Instance.Release(ref _renderTexture);
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
        
        private void SetBackground(Camera camera, int layer, RawImage image)
        {
            Blur(camera, layer, image);
        }

        private void Blur(Camera camera, int layer, RawImage image)
        {
            // Half the resolution from QualitySettingsController; for example, 1920 by 1080
            // becomes 960 by 540.
            var halfSize = QualitySettingsController.GetResolution(true) * 0.5f;
            // The previous texture goes back to the pool before a new one is taken, so this
            // component holds one texture at a time.
            Singleton<TexturesPool>.Instance.Release(ref _renderTexture);
            _renderTexture = Singleton<TexturesPool>.Instance.GetTexture(halfSize);

            _camera.CopyFrom(camera);
            // CopyFrom also copies the culling mask, so the mask is replaced afterwards:
            // everything except the given layer is drawn.
            _camera.cullingMask = ~(1 << layer);

            transform.position = camera.transform.position;
            transform.rotation = camera.transform.rotation;

            foreach (var unit in Unit.GetAllUnits())
            {
                unit.SetVisible(false);
            }

            // The custom target is set for this one render only and cleared right after, so the
            // effects camera goes back to its normal output.
            _cameraController.CustomTarget = _renderTexture;
            _camera.Render();
            _cameraController.CustomTarget = null;

            _blur.enabled = true;
            _blur.ProccesImage(_renderTexture, _renderTexture);
            _blur.enabled = false;

            image.texture = _renderTexture;
            // Callers clear the image to transparent before the request; the white tint shows the
            // finished texture unchanged.
            image.color = Color.white;

            foreach (var unit in Unit.GetAllUnits())
            {
                unit.SetVisible(true);
            }
        }
    }
}
