/*
 * Slides the weapon model on the upgrade screen between its normal position and a preview position
 * shifted by _previewModelOffset. The upgrade screen's preview event starts a transition, the
 * screen model event supplies the model transform, and Update interpolates linearly over
 * _previewTransitionDuration. _transitionTimer counts elapsed time in the current transition; it
 * starts at the full duration, so nothing moves until a preview toggle.
 */
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.Time;
using UnityEngine;

namespace UI.Screens.WeaponUpgrade
{
    public partial class WeaponUpgradePreviewTransition : MonoBehaviour
    {
        [SerializeField] private float _previewTransitionDuration;
        private Yarx.CompositeDisposable _subscriptions;
        public float _transitionTimer;
        private Transform _modelTransform;
        private bool _isPreviewMode;

        private void OnEnable()
        {
            _isPreviewMode = false;
            _transitionTimer = _previewTransitionDuration;

            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ScreenType, GameObject>("ScreenModelSettingsController.eventUpdateSettints", OnScreenModelUpdated),
                CommandsStreams.Main.Subscribe<bool>("WeaponUpgradeScreen.eventSetPreview", OnSetPreview),
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            // Vector3.Lerp clamps t to 0..1, so a last frame that overshoots the duration still
            // ends exactly at the finish position.
            if (_transitionTimer < _previewTransitionDuration)
            {
                _transitionTimer += GameTime.DeltaTime;
                float t = _transitionTimer / _previewTransitionDuration;
                _modelTransform.position = Vector3.Lerp(_transitionStartPosition, _transitionFinishPosition, t);
            }
        }

        private void OnSetPreview(bool enablePreview)
        {
            // Repeated events with the same value are ignored so the offset is not applied twice.
            if(_isPreviewMode == enablePreview)
            {
                return;
            }

            _isPreviewMode = enablePreview;
            // Reversing midway only undoes the distance already covered. Example: with duration 1,
            // toggled after 0.4, the timer becomes 0.6 and t = 1 - 0.6 = 0.4, so the model moves
            // back 0.4 of the offset over the remaining 0.4 seconds. From rest (timer 1) the timer
            // becomes 0 and the full offset applies over the full duration.
            _transitionTimer = Mathf.Clamp(_previewTransitionDuration - _transitionTimer, 0f, _previewTransitionDuration);

            float t = 1f - _transitionTimer / _previewTransitionDuration;
            Vector3 interpolatedTransitionOffset = t * (enablePreview ? _previewModelOffset : -_previewModelOffset);

            _transitionStartPosition = _modelTransform.position;
            _transitionFinishPosition = _transitionStartPosition + interpolatedTransitionOffset;
        }

        private void OnScreenModelUpdated(ScreenType screenType, GameObject model)
        {
            if (screenType == ScreenType.WeaponUpgrade)
            {
                _modelTransform = model.transform;
                // A model delivered while preview is active is shifted at once, so it sits at the
                // preview position without a transition.
                if(_isPreviewMode)
                {
                    _modelTransform.position += _previewModelOffset;
                }
            }
        }
    }
}
