/*
 * Shows the player's oldest active task as a small panel and animates it in and out. On Start it
 * asks for user info through the command stream. Once that callback runs, it subscribes to
 * base-scene loads, screen open and close events, and the oldest-active-task value. A task change
 * updates the label and either plays Show at once or, if the object is inactive, sets a flag that
 * the next OnEnable uses. The panel stays active only while every opened screen is in
 * _showOnScreens. Any touch while it is shown minimizes it, except for training tasks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace UI.Screens.Tasks
{
    public class TaskPanel : MonoBehaviour
    {
        /// <summary>
        /// Animator integer parameter. SetState writes the State value cast to int here, so the
        /// animator conditions must use Show=0, Shown=1, Hidden=2 and Hide=3.
        /// </summary>
        private const string ANIMATOR_STATE_KEY = "TaskState";

        /// <summary>
        /// Waited in realtime seconds, so Time.timeScale does not stretch it.
        /// </summary>
        [SerializeField] private float _delayBeforeFirstShowing = 1.0f;

        [SerializeField] private Text _titleLabel;
        /// <summary>
        /// The panel is activated only when all opened screens appear in this list.
        /// </summary>
        [SerializeField] private List<ScreenType> _showOnScreens;

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// True after Hidden or Hide; while true, Update ignores touches.
        /// </summary>
        private bool _isMinimized;
        /// <summary>
        /// Set when a new task arrives while the panel is inactive, so the next OnEnable plays Show
        /// instead of Hidden; cleared once used.
        /// </summary>
        private bool _wasReceivedNewTask;
        private ServerSide.UserInfoComponents.TaskInfo _task;
        private Animator _animator;

        private Animator Animator
        {
            get { return _animator ?? (_animator = GetComponent<Animator>()); }
        }

        public enum State
        {
            Show,
            Shown,
            Hidden,
            Hide
        }

        private void Start()
        {
            // Subscriptions are created only in the OnGetUserInfo callback, so no handler below
            // runs before user info is delivered.
            CommandsStreams.Main.OnNext<Action<ServerSide.UserInfo>>("AuthServerBehaviour.getUserInfo", OnGetUserInfo);
        }

        private void OnEnable()
        {
            // Each re-enable picks a state from the current task: training tasks stay Shown, a
            // pending new task plays Show, and anything else stays Hidden.
            SetStartState(false);
        }

        private IEnumerator DelayedShowing()
        {
            yield return new WaitForSecondsRealtime(_delayBeforeFirstShowing);

            SetState(State.Show);
        }

        private void SetStartState(bool isFirstStart)
        {
            if (isFirstStart)
            {
                SetState(State.Hidden);
                // Unity cannot start a coroutine on an inactive object, so an inactive panel just
                // stays Hidden here.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(DelayedShowing());
                }
            }
            else
            {
                // Training tasks are pinned as Shown without the entry animation, and Minimize
                // never hides them.
                if (_task != null && _task.StorageTask != null && _task.StorageTask.Training)
                {
                    SetState(State.Shown);
                }
                else if (_wasReceivedNewTask)
                {
                    SetState(State.Show);
                    _wasReceivedNewTask = false;
                }
                else
                {
                    SetState(State.Hidden);
                }
            }
        }

        private void SetState(State state)
        {
            Animator.SetInteger(ANIMATOR_STATE_KEY, (int) state);

            // Show and Shown clear the flag, so Update starts watching for touches again.
            _isMinimized = state == State.Hidden || state == State.Hide;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Update()
        {
            if (_isMinimized)
            {
                return;
            }

            // Any touch at all counts, including one on the panel itself.
            if (Input.touchCount > 0)
            {
                Minimize();
            }
        }

        public void OnClick()
        {
            CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.Tasks, false, new object());
        }

        private void OnGetUserInfo(ServerSide.UserInfo userInfo)
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("ConnectionScreensController.BaseLoaded", OnBaseSceneLoaded),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnActiveScreenChanged),
                CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnActiveScreenChanged),
                userInfo.Tasks.OldestActiveTask.Subscribe(OnTaskChanged)
            };
        }

        private void OnBaseSceneLoaded(bool firstTime)
        {
            // On later loads the panel is hidden first; the first load instead goes through the
            // delayed Show in SetStartState.
            if (!firstTime)
            {
                Minimize();
            }

            // UpdateView may deactivate the object, and in that case SetStartState skips the
            // delayed-show coroutine.
            UpdateView(_task);
            SetStartState(firstTime);
        }

        private void OnTaskChanged(ServerSide.UserInfoComponents.TaskInfo task)
        {
            // Compared by reference: re-emitting the same instance does nothing, while a new
            // instance always counts as a change.
            if (!ReferenceEquals(_task, task))
            {
                if (!gameObject.activeInHierarchy)
                {
                    _wasReceivedNewTask = true;
                }
                else
                {
                    SetState(State.Show);
                }

                UpdateView(task);
            }
        }

        private void OnActiveScreenChanged(ScreenType screenType)
        {
            // Refreshes only for screens that don't allow the panel; UpdateView then re-checks the
            // full list of opened screens.
            if (!_showOnScreens.Contains(screenType))
            {
                UpdateView(_task);
            }
        }
    
        private void UpdateView(ServerSide.UserInfoComponents.TaskInfo task)
        {
            _task = task;
            if (_task == null)
            {
                // With no task the panel is deactivated and the label keeps its old text.
                gameObject.SetActive(false);
                return;
            }

            _titleLabel.text = _task.StorageTask.Title;

            CommandsStreams.Main.OnNext
            (
                "UIManager.getOpenedScreens",
                (Action<List<ScreenType>>) (openedScreens =>
                {
                    // All returns true on an empty list, so the panel shows when no screen is
                    // open. Example: opened [Tasks] with Tasks listed gives active; adding any
                    // unlisted screen gives inactive.
                    var active = openedScreens.All(type => _showOnScreens.Contains(type));
                    gameObject.SetActive(active);
                })
            );
        }

        private void Minimize()
        {
            // Training tasks are never minimized, so the panel stays on screen for them.
            if (_task != null && !_task.StorageTask.Training)
            {
                SetState(State.Hide);
            }
        }
    }
}
