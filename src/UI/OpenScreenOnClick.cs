/*
 * Opens a configured screen on click unless the primary touch has moved too far. Update adds the
 * primary touch's movement in inches each frame and resets the total when there is no touch.
 * OnClick ignores drags, plays an optional sound and then calls the virtual PerformClickAction,
 * which subclasses override. OpenScreen sends either a plain open command or an open command with
 * an empty context.
 */
using Assets.Scripts.Common;
using GamePlay.Audio;
using JetBrains.Annotations;
using ServerData;
using UnityEngine;

namespace UI
{
    public class OpenScreenOnClick : MonoBehaviour
    {
        public ScreenType Screen;

        [SerializeField]
        private bool _initWithEmptyContext;

        [SerializeField]
        private AudioSource _audioSource;

        /// <summary>
        /// Total primary-touch movement in inches since the touch began; zero whenever no touch is
        /// present.
        /// </summary>
        private float _distance;
        [SerializeField]
        private float _dragThreshold = 0.10f;

        private Vector2 _fakeTouchPosition = Vector2.zero;

        /// <summary>
        /// Обработка нажатия (нажатиями считаются всего лишь перемещения мыши на малые расстояния)
        /// </summary>
        [UsedImplicitly]
        public void OnClick()
        {
            // Treats the input as a drag. With the default 0.10 threshold, a touch that moved 0.3
            // inches in total is ignored. Mouse input never adds distance, so mouse clicks always
            // pass.
            if (_distance > _dragThreshold)
            {
                return;
            }
            
            if ( _audioSource != null)
            {
                _audioSource.PlayRestricted();
            }
            
            PerformClickAction();
        }

        /// <summary>
        /// Subclasses replace this to act differently; the drag check and sound have already run.
        /// </summary>
        protected virtual void PerformClickAction()
        {
            OpenScreen();
        }

        protected void OpenScreen()
        {
            if (_initWithEmptyContext)
            {
                // Passes a new empty object as the screen context.
                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", Screen, true, new object());
            }
            else
            {
                CommandsStreams.Main.OnNext("UIManager.openScreen", Screen, true);
            }
        }

        public void Update()
        {
            if (Input.touches.Length > 0)
            {
                Touch primaryTouch = Input.touches[0];
                // Converts the per-frame movement magnitude to inches and accumulates it, so slow
                // drags add up over several frames.
                _distance += Utils.GetInch(primaryTouch.deltaPosition.magnitude);
            }
            else
            {
                _distance = 0f;
            }
        }
    }
}
