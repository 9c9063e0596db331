/*
 * Drives the animator of one terror point marker through failed, won and vanish animations, and
 * reports progress on the main command stream. Initialize and ShowDestroing set the state, and
 * Focus asks for a transition animation. The globe-shown event then runs UpdateFailTrigger to
 * choose the animator triggers. For a point marked for destruction, the win or fail trigger is
 * followed by the vanish trigger, and the hidden and finished events are published after _hideTime
 * seconds.
 */
using Network;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Globe
{
    public class TerrorPoint : MonoBehaviour, IFocusablePoint
    {
        public const string EVENT_POINT_HIDDEN = "TerrorPoint.hidden";
        public const string EVENT_TERROR_POINT_ANIM_STARTED = "TerrorPoint.terrorPointAnimStarted";
        public const string EVENT_TERROR_POINT_ANIM_FINISHED = "TerrorPoint.terrorPointAnimFinished";

        private const string FAIL_TRANSITION_TRIGGER = "FailTransition";
        private const string FORCE_FAIL_TRIGGER = "Fail";
        private const string DESTROY_TRIGGER = "Vanish";
        private const string WIN_TRIGGER = "Win";
        private const string TERROR_TYPE_PARAM = "TerrorType";

        [SerializeField] private float _hideTime = 1.5f;
        
        private State _state = State.None;
        /// <summary>
        /// -1 means the level is unknown, and ShowDestroing then derives it from the last fight.
        /// </summary>
        private int _terrorLevel = -1;
        private bool _isInTransition;
        private bool _isShouldBeDestroyed;
        private bool _isGlobeShown;
        /// <summary>
        /// Non-null once the vanish sequence has started, which stops it from starting twice.
        /// </summary>
        private Coroutine _destroyCoroutine;
        private CompositeDisposable _subscriptions;

        private Animator _animator;

        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", OnGlobeShown)
            };
        }
        
        private void OnDisable()
        {
            // Clearing the flag means a Focus made before the component was disabled no longer
            // selects the transition animation.
            _isInTransition = false;
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnGlobeShown()
        {
            // Stays true after this, so a later ShowDestroing call can start the vanish sequence
            // at once while the component is enabled.
            _isGlobeShown = true;
            UpdateFailTrigger();
        }

        private Animator Animator
        {
            get
            {
                Animator result;
                // Uses Unity's object truth test, so a destroyed cached animator is fetched again.
                if (_animator)
                {
                    result = _animator;
                }
                else
                {
                    result = _animator = GetComponent<Animator>();
                }

                return result;
            }
        }

        private void UpdateFailTrigger()
        {
            if (_state == State.None)
            {
                return;
            }

            CommandsStreams.Main.OnNext(EVENT_TERROR_POINT_ANIM_STARTED);

            if (_isShouldBeDestroyed)
            {
                ShowDestroingPoint();
                return;
            }

            if (_isInTransition)
            {

                if (_state == State.Failed)
                {
                    SetTrigger(FAIL_TRANSITION_TRIGGER);
                    // Resetting any pending Fail trigger leaves only the transition trigger set.
                    Animator.ResetTrigger(FORCE_FAIL_TRIGGER);
                }
                else if (_state == State.Won)
                {
                    SetTrigger(WIN_TRIGGER);
                    SetAnimTerrorType();
                }

                _isInTransition = false;

                CommandsStreams.Main.OnNext(EVENT_TERROR_POINT_ANIM_FINISHED);

            }
            else
            {
                // Only the Failed state reaches here, because Won is set together with the
                // destruction flag. Without a prior Focus, the failed look is set directly.
                SetTrigger(FORCE_FAIL_TRIGGER);
                CommandsStreams.Main.OnNext(EVENT_TERROR_POINT_ANIM_FINISHED);
            }
        }

        private void SetTrigger(string key)
        {
            Animator.SetTrigger(key);
        }

        private void ShowDestroingPoint()
        {
            if (_destroyCoroutine != null)
            {
                return;
            }

            if (_state == State.Failed)
            {
                SetTrigger(FORCE_FAIL_TRIGGER);
            }
            else if (_state == State.Won)
            {
                // The screen button is switched off only on a win, but the completion callback
                // switches it back on in both cases.
                CommandsStreams.Main.OnNext("GlobeScreen.switchActualButton", false);
                SetTrigger(WIN_TRIGGER);
                SetAnimTerrorType();
            }

            SetTrigger(DESTROY_TRIGGER);

            System.Action onCompleted = () =>
            {
                // restore interactability of screen
                CommandsStreams.Main.OnNext("GlobeScreen.switchActualButton", true);

                CommandsStreams.Main.OnNext(EVENT_POINT_HIDDEN, this);
                CommandsStreams.Main.OnNext(EVENT_TERROR_POINT_ANIM_FINISHED);
            };

            // Started on DoOnMainThread.Instance rather than on this component, with _hideTime as
            // the delay before the completion callback.
            _destroyCoroutine = Assets.Scripts.Common.Utils.StartDelayedCoroutine(DoOnMainThread.Instance, _hideTime, onCompleted);

        }

        private void SetAnimTerrorType()
        {
            Animator.SetInteger(TERROR_TYPE_PARAM, _terrorLevel);
        }

        public void ShowDestroing(bool lastFightIsVictory, int terrorLevel)
        {
            // Setting the level first skips the last-fight lookup in the other overload, unless -1
            // is passed.
            _terrorLevel = terrorLevel;
            ShowDestroing(lastFightIsVictory);
        }

        public void ShowDestroing(bool lastFightIsVictory)
        {
            if (_terrorLevel == -1)
            {
                GamePlay.LastFightInfo lastFightInfo = GamePlay.LastFightInformation.LoadFightInfo();
                var storage = ServerData.Storage.GetStorage();
                // For example, if the last fight's mission id is not a terror id in storage, the
                // level becomes 1.
                _terrorLevel = storage.Terrors.ContainsKey(lastFightInfo.MissionId) ? storage.Terrors[lastFightInfo.MissionId].Type.Complexity : 1;
            }

            _isShouldBeDestroyed = true;
            _state = lastFightIsVictory ? State.Won : State.Failed;

            // Otherwise the sequence waits until the globe-shown event calls UpdateFailTrigger.
            if (_isGlobeShown && isActiveAndEnabled)
            {
                ShowDestroingPoint();
            }
        }

        public void Focus()
        {
            if (_state == State.None)
            {
                return;
            }

            // Has no effect while the state is None. The next UpdateFailTrigger reads the flag and
            // clears it.
            _isInTransition = true;
        }

        public void Initialize(FailedTerrorInfo info)
        {
            // Any non-null info starts the point in the failed state, and null leaves it inert.
            _state = info != null ? State.Failed : State.None;
        }

        private enum State
        {
            Won,
            Failed,
            None
        }
        
    }
}
