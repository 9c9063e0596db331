/*
 * Holds a player task's status and its open and complete timestamps against the task's storage
 * definition. Tasks compare by task id. It is filled either from a server record or locally when a
 * task opens.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
	public class TaskInfo : QuestInfoBase, IComparable<TaskInfo>, IComparable
	{
		private const string OPEN_TIME_KEY = "openTime";
		private const string COMPLETE_TIME_KEY = "completeTime";

		public ServerData.UserTask StorageTask { get; private set; }
		
		public readonly UnityBehavior<int> OpenTime = new UnityBehavior<int>(0);
		public readonly UnityBehavior<int> CompleteTime = new UnityBehavior<int>(0);

		public int Id => StorageTask.Id;

		/// <summary>
		/// Rewarded counts as completed too.
		/// </summary>
		public bool IsCompleted => Status.CurrentValue == StatusType.Completed
		                           || Status.CurrentValue == StatusType.Rewarded;

		public TaskInfo(ServerData.UserTask storageTask, Dictionary<string, object> data) : base(data)
		{
			StorageTask = storageTask;
			UpdateData(data);
		}

		/// <summary>
		/// A locally created task starts Active with OpenTime set to now and CompleteTime 0, until
		/// server data replaces them.
		/// </summary>
		public TaskInfo(ServerData.UserTask storageTask) : base(StatusType.Active)
		{
			StorageTask = storageTask;
			OpenTime.OnNext(TimeManager.Get().Now.GetUnixTimeStamp());
		}

		public override void UpdateData(Dictionary<string, object> data)
		{
			base.UpdateData(data);
			// Missing times read as 0.
			OpenTime.OnNext(JsonUtils.JsonGetInt(OPEN_TIME_KEY, data, 0));
			CompleteTime.OnNext(JsonUtils.JsonGetInt(COMPLETE_TIME_KEY, data, 0));
		}

		public int CompareTo(TaskInfo other)
		{
			return Id.CompareTo(other.Id);
		}

		public int CompareTo(object obj)
		{
			var other = obj as TaskInfo;
			// Anything that isn't a TaskInfo, including null, compares as -1.
			return other != null? CompareTo(other): -1;
		}
	}
}
