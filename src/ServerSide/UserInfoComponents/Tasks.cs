/*
 * Keeps the player's task list in step with server data and tracks the oldest task not yet
 * completed; both full updates and locally added tasks send UserInfo.TasksUpdated.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class Tasks
	{
		public const string TASKS_KEY = "tasks";

		public readonly ReactiveList<TaskInfo> TaskInfos = new ReactiveList<TaskInfo>();
		public readonly UnityBehavior<TaskInfo> OldestActiveTask = new UnityBehavior<TaskInfo>(null);

		public void Update(ServerData.Storage storage, Dictionary<string, object> data, bool onlyAdd = false)
		{
			// Without the tasks key, the list, OldestActiveTask and the event are all left
			// untouched.
			if (!data.ContainsKey(TASKS_KEY))
			{
				return;
			}

			// With onlyAdd, tasks absent from the data stay; otherwise they are removed after the
			// loop.
			List<TaskInfo> infosForRemove = onlyAdd ? new List<TaskInfo>() : TaskInfos.ToList();
			Dictionary<string, object> taskInfos = JsonUtils.JsonGetHashtable(TASKS_KEY, data);
			foreach (KeyValuePair<string, object> keyValuePair in taskInfos)
			{
				int taskId = keyValuePair.Key.ConvertToInt();
				Dictionary<string, object> taskInfoData = keyValuePair.Value.CastToDictonary();

				TaskInfo info = TaskInfos.Find(q => q.Id == taskId);
				if (info != null)
				{
					infosForRemove.Remove(info);
					info.UpdateData(taskInfoData);
					continue;
				}

				var task = storage.UserTasks.GetValueAlways(taskId);
				if (task != null)
				{
					TaskInfos.Add(new TaskInfo(task, taskInfoData));
				}
				else
				{
					// Ids unknown to storage are logged and skipped.
					Debug.LogError("Can't find task {0} in storage.".F(taskId));
				}
			}

			infosForRemove.ForEach(info => TaskInfos.Remove(info));
			TaskInfo oldest = null;
			foreach (TaskInfo taskInfo in TaskInfos)
			{
				if (taskInfo.IsCompleted)
				{
					continue;
				}
				// Keeps the smallest OpenTime; on a tie the later task in the list wins, e.g. open
				// times 100, 50, 50 pick the third; with no active task the result is null.
				if (oldest != null && oldest.OpenTime.CurrentValue < taskInfo.OpenTime.CurrentValue)
				{
					continue;
				}
				oldest = taskInfo;
			}
			OldestActiveTask.OnNext(oldest);
			CommandsStreams.Main.OnNext("UserInfo.TasksUpdated");
		}

		public void AddTask(ServerData.UserTask storageTask)
		{
			// A task id already in the list makes this a no-op with no event.
			if (TaskInfos.All(info => info.Id != storageTask.Id))
			{
				var taskInfo = new TaskInfo(storageTask);
				TaskInfos.Add(taskInfo);
				// The new task becomes the oldest only when none is tracked; otherwise the current
				// one is kept.
				if (OldestActiveTask.CurrentValue == null)
				{
					OldestActiveTask.OnNext(taskInfo);
				}
				CommandsStreams.Main.OnNext("UserInfo.TasksUpdated");
			}
		}

		public bool Contains(ServerData.UserTask task)
		{
			return TaskInfos.Find(taskInfo => taskInfo.Id == task.Id) != null;
		}
		
		public bool IsCompleted(ServerData.UserTask task)
		{
			TaskInfo taskInfo = TaskInfos.Find(info => info.Id == task.Id);
			return taskInfo != null && taskInfo.IsCompleted;
		}
		
		public bool IsCompleted(int taskId)
		{
			TaskInfo taskInfo = TaskInfos.Find(info => info.Id == taskId);
			return taskInfo != null && taskInfo.IsCompleted;
		}
	}
}
