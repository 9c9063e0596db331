/*
 * Shows or hides an indicator by whether all of the user's tasks are completed. Start asks for the
 * user info through a callback, which then subscribes to the task list. Each task that arrives
 * gets its own status subscription, and every status change rechecks all tasks. All subscriptions
 * share one composite that is disposed on destroy.
 */
using System;
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI
{
    public class TaskIndicator : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;
        private UserInfo _userInfo;

        public void Start()
        {
            CommandsStreams.Main.OnNext("AuthServerBehaviour.getUserInfo", (Action<UserInfo>) OnGetUserInfo);
        }

        private void OnGetUserInfo(UserInfo userInfo)
        {
            _userInfo = userInfo;
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(_userInfo.Tasks.TaskInfos.Subscribe(OnUpdateTasks));
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnUpdateTasks(ReactiveListCommand command, TaskInfo[] tasks)
        {
            switch (command)
            {
                case ReactiveListCommand.NewList:
                case ReactiveListCommand.Add:
                case ReactiveListCommand.AddRange:
                case ReactiveListCommand.NewElements:
                    // Status subscriptions are added to the same composite for every batch of new
                    // tasks. Remove and Clear neither add nor drop any subscription.
                    if (tasks != null)
                        for (var i = 0; i < tasks.Length; i++)
                            _subscriptions.Add(tasks[i].Status.Subscribe(status => UpdateTaskIndicator()));

                    break;
                case ReactiveListCommand.Remove:
                case ReactiveListCommand.Clear:
                    break;
                default:
                    // Any list command not listed above throws instead of being ignored.
                    throw new ArgumentOutOfRangeException(nameof(command), command, null);
            }
        }

        private void UpdateTaskIndicator()
        {
            // All returns true for an empty list, so a user with no tasks gets the indicator
            // hidden once this runs.
            var isDailyTaskCompleted = _userInfo.Tasks.TaskInfos.All(task => task.IsCompleted);
            gameObject.SetActive(!isDailyTaskCompleted);
        }
    }
}
