/*
 * Sets a shared material's alpha from the camera's height. Game start fixes a reference height and
 * fetches the camera and its holder. Each frame, where the camera sits between that height and the
 * holder's height picks an alpha between two bounds. Zooming in forces zero alpha until zoom out.
 */
using UnityEngine;
using Yarx;

namespace GamePlay
{
    public class TransparencyControllerByCameraPosition : MonoBehaviour
    {
        [SerializeField] private MeshRenderer _renderer;
        [SerializeField] private float _minLerpValue;

        [SerializeField] private float _maxLerpValue = 0.404f;

        [SerializeField] private float _startOffsetFromBlake = 1f;
        private CompositeDisposable _subscriptions;
        private float _startHeight;
        private Transform _cameraHolder;
        private bool _isZoomIn;
        private Camera _camera;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<Network.StartGameData>("Connector.startGame", OnStartGame),
                CommandsStreams.Main.Subscribe<float, ServerData.WeaponKinds>("PlayerController.ZoomIn", OnZoomIn),
                CommandsStreams.Main.Subscribe("PlayerController.ZoomOut", OnZoomOut)
            };
        }

        private void OnZoomOut()
        {
            _isZoomIn = false;
            // Recomputes the alpha at once rather than leaving it at zero until the next frame.
            Update();
        }

        private void OnZoomIn(float fov, ServerData.WeaponKinds type)
        {
            SetTransparency(0);
            // While this is set, Update returns early, so the zero alpha set above stays.
            _isZoomIn = true;
        }

        private void OnStartGame(Network.StartGameData startGameData)
        {
            // Fixed once per game; Update measures the camera's height against it.
            _startHeight = Unit.GetPlayerUnit().transform.position.y + _startOffsetFromBlake;
            _cameraHolder = Assets.Scripts.Common.Utils.GetFromStream<Transform>("TopDownCameraManager.EventGetCameraHolder", null);
            _camera = Assets.Scripts.Common.Utils.GetFromStream<Camera>("TopDownCameraManager.EventGetCamera", null);
        }

        private void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            // Before game start the camera references are null, so nothing changes.
            if (_isZoomIn || _cameraHolder == null || _camera == null)
            {
                return;
            }
            var heightGod = _cameraHolder.transform.position.y;
            var height = _camera.transform.position.y;
            // Example: start 2, holder 12 and camera 7 give 0.5, so with bounds 0 and 0.404 the
            // alpha is 0.202; Mathf.Lerp clamps values outside 0..1.
            var lerpValue = (height - _startHeight)/(heightGod - _startHeight);
            SetTransparency(Mathf.Lerp(_minLerpValue, _maxLerpValue, lerpValue));
        }

        private void SetTransparency(float alpha)
        {
            // Editing sharedMaterial changes every renderer that uses this material.
            var material = _renderer.sharedMaterial;
            var color = material.GetColor("_Color");
            color.a = alpha;
            material.SetColor("_Color", color);
        }
    }
}
