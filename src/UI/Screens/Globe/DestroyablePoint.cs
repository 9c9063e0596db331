/*
 * Plays a point's destroy animation once a destroy has been requested and the globe has been
 * shown, in either order, and again on re-enable if both already hold. After DestroyTime seconds
 * it broadcasts the actual-button switch and EVENT_POINT_HIDDEN with this point. A pending
 * coroutine blocks any restart until it finishes.
 */
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using Yarx.Extentions;

namespace UI.Screens.Globe
{
    public class DestroyablePoint : MonoBehaviour
    {
        public const string EVENT_POINT_HIDDEN = "DestroyablePoint.hidden";

        private const string WIN_TRIGGER = "Win";

        /// <summary>
        /// Stashes differs from Default only by also setting the animator integer "TerrorType".
        /// </summary>
        public enum DestroyMode
        {
            Default,
            Stashes
        }

        private bool _shouldBeDestroyed;
        private bool _isGlobeShown;
        private Coroutine _destroyCoroutine;

        [SerializeField] private float DestroyTime = 1.5f;
        private Animator _animator;

        void Awake()
        {
            _animator = GetComponentInChildren<Animator>();
            // WhileAlive ties the globe-shown subscription to this component's lifetime.
            CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", OnGlobeShown).WhileAlive(this);
        }

        private void OnGlobeShown()
        {
            _isGlobeShown = true;
            if (_shouldBeDestroyed)
            {
                StartDestroying(DestroyMode.Default);
            }
        }

        public void ShowDestroy()
        {
            _shouldBeDestroyed = true;
            if (_isGlobeShown)
            {
                StartDestroying(DestroyMode.Default);
            }
        }

        void OnEnable()
        {
            if (_isGlobeShown && _shouldBeDestroyed)
            {
                StartDestroying(DestroyMode.Default);
            }
        }

        public void StartDestroying(DestroyMode mode = DestroyMode.Default)
        {
            // While a destroy is pending, further calls do nothing; the completion callback clears
            // this so a later call can replay it.
            if (_destroyCoroutine != null) return;

            // Without an animator the delay and broadcasts still run, just without animation.
            if (_animator != null)
            {
                _animator.SetTrigger(WIN_TRIGGER);
                if (mode == DestroyMode.Stashes)
                {
                    _animator.SetInteger("TerrorType", 6);
                }
            }

            System.Action onDestroied = () =>
            {
                _destroyCoroutine = null;
                CommandsStreams.Main.OnNext("GlobeScreen.switchActualButton", true);
                CommandsStreams.Main.OnNext(EVENT_POINT_HIDDEN, this);
            };
            // The delay runs on DoOnMainThread.Instance rather than on this component.
            _destroyCoroutine = Utils.StartDelayedCoroutine(DoOnMainThread.Instance, DestroyTime, onDestroied);
        }
    }
}
