/*
 * Tasks screen that lists the player's tasks under an Active tab and a Completed tab. While
 * enabled it listens for tab selection events and for changes to the task list. InitWithContext
 * resets to the Active tab, rebuilds and rewinds the list, and broadcasts the selection so the tab
 * buttons update. It also subscribes to the status of each task that was incomplete at that
 * moment. Every refresh goes through UpdateContent, which clears the container and rebuilds it
 * from a filtered, sorted copy.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;

namespace UI.Screens.Tasks
{
    [UiScreen(Type = ScreenType.Tasks)]
    [RequireComponent(typeof(ContainerManager))]
    public class TaskScreen : MonoBehaviour, IInitWithContext
    {
        [SerializeField] private ScrollRect _listContainer;

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Kept apart from _subscriptions because it is replaced on every InitWithContext and holds
        /// one status subscription per task that was incomplete then.
        /// </summary>
        private CompositeDisposable _taskCompleteSubscriptions;

        private TaskScreenTab.Type _currentTab;

        private ContainerManager _itemsContainer;

        private void Awake()
        {
            _itemsContainer = GetComponent<ContainerManager>();
        }

        private void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<TaskScreenTab.Type>(TaskScreenTab.EVENT_SELECTED, SelectTab),
                userInfo.Tasks.TaskInfos.Subscribe(OnTasksChanged)
            };
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            Utils.DisposeAndSetNull(ref _taskCompleteSubscriptions);
        }

        public void InitWithContext(object context)
        {
            // Set before the broadcast below, so if SelectTab receives it, SelectTab sees no
            // change and skips the sound and the second rebuild.
            _currentTab = TaskScreenTab.Type.Active;

            UpdateContent();
            ResetScroll();
            // The tab buttons listen to the same event and update their highlight.
            CommandsStreams.Main.OnNext(TaskScreenTab.EVENT_SELECTED, TaskScreenTab.Type.Active);

            var userInfo = UserInfo.GetUserInfo();
            // Old status subscriptions are released before new ones replace them. Tasks added
            // later are not subscribed here, but list changes still reach OnTasksChanged.
            Utils.Dispose(_taskCompleteSubscriptions);
            _taskCompleteSubscriptions = new CompositeDisposable();

            foreach (var taskInfo in userInfo.Tasks.TaskInfos)
            {
                // Only incomplete tasks can move to the Completed tab, so they are the only ones
                // watched.
                if (!taskInfo.IsCompleted)
                    _taskCompleteSubscriptions.Add(taskInfo.Status.Subscribe(OnTaskStateChanged));
            }
        }

        private void SelectTab(TaskScreenTab.Type tab)
        {
            // Selecting the current tab again does nothing: no sound, scroll reset or rebuild.
            if (_currentTab != tab)
            {
                CommandsStreams.Main.OnNext
                (
                    "SoundManager.EventSoundAction",
                    BaseScene.SoundManager.ActionE.TaskTabSwitch
                );
                _currentTab = tab;
                ResetScroll();
                UpdateContent();
            }
        }

        private void ResetScroll()
        {
            // Stopping inertia first keeps the scroll from drifting away from the reset position.
            _listContainer.StopMovement();
            _listContainer.content.anchoredPosition = Vector2.zero;
        }

        private void UpdateContent()
        {
            var isCompletedTab = _currentTab == TaskScreenTab.Type.Completed;
            var userInfo = UserInfo.GetUserInfo();
            // Filtering and sorting work on a copy, so the task list itself is not reordered.
            var tasks = userInfo.Tasks.TaskInfos
                                       .ToList()
                                       .FindAll(info => info.IsCompleted == isCompletedTab);

            if (isCompletedTab)
            {
                // Descending order, newest first. Example: complete times 5 and 9 are listed as 9,
                // then 5.
                tasks.Sort((a, b) => b.CompleteTime.CurrentValue.CompareTo(a.CompleteTime.CurrentValue));
            }
            else
            {
                tasks.Sort((a, b) => b.OpenTime.CurrentValue.CompareTo(a.OpenTime.CurrentValue));
            }

            // Every refresh clears the container and fills it again, with each item's TaskListItem
            // given its task.
            _itemsContainer.Clear();
            _itemsContainer.FillWithItems<TaskInfo>(tasks,
                (task, go) => { go.GetComponent<TaskListItem>().UpdateView(task); });
        }

        private void OnTasksChanged(ReactiveListCommand listCommand, TaskInfo[] tasks)
        {
            // NewList commands are ignored; every other list command rebuilds the content.
            if (listCommand != ReactiveListCommand.NewList)
            {
                UpdateContent();
            }
        }

        private void OnTaskStateChanged(QuestInfoBase.StatusType taskType)
        {
            // Both Completed and Rewarded trigger a refresh; all other statuses are ignored.
            if (taskType == QuestInfoBase.StatusType.Completed || taskType == QuestInfoBase.StatusType.Rewarded)
                UpdateContent();
        }
    }
}
