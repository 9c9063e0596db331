/*
 * Renders one quest as a list row. Init copies the quest's first target and first reward into
 * labels and a reward item. While the row is enabled, subscriptions forward the quest's Status to
 * the animator's RewardState integer and its Progress to the progress bar. OnEnable and OnDisable
 * create and dispose those subscriptions, so a row hidden and shown again resumes tracking the
 * same quest. The take-reward button either broadcasts a row click or, for a completed quest,
 * sends a finish command whose success is announced on the main command stream.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerSide.Commands;
using ServerSide.UserInfoComponents;
using ServerData;
using UI.Screens.Campaign;
using UI.Screens.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Quests
{
	[RequireComponent(typeof (Animator))]
	public class QuestPanelRow : MonoBehaviour, IComparable<QuestPanelRow>
	{
		public const string EVENT_REWARD_TAKEN = "QuestPanelRow.eventRewardTaken";
		public const string EVENT_ROW_CLICK = "QuestPanelRow.eventRowClick";

		[SerializeField] private Text _goalLabel;
		[SerializeField] private Text _progressLabel;
		[SerializeField] private RewardItem _rewardItem;
		[SerializeField] private DeltaProgressbar _progressBar;

		private bool _enabled;
		public QuestInfo QuestInfo { get; private set; }
		private CompositeDisposable _subscriptions;
		private Animator _animator;
		/// <summary>
		/// Looks the Animator up once and caches it; RequireComponent on the class keeps
		/// GetComponent from coming back empty.
		/// </summary>
		private Animator Animator
		{
			get
			{
				if (_animator == null)
				{
					_animator = GetComponent<Animator>();
				}
				return _animator;
			}
		}
		private void OnEnable()
		{
			// A row enabled before Init has no quest yet, so it subscribes later from Init
			// instead.
			if (QuestInfo != null)
			{
				SubscribeToEvents();
				UpdateStatus(QuestInfo.Status.CurrentValue);
			}
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		public void Init(QuestInfo questInfo, bool isOpened)
		{
			QuestInfo = questInfo;
			Animator.SetBool("isOpened", isOpened);
			// Only the first target is shown; for a target value of 10 and a statistic value of 3
			// the progress label reads 3/10.
			var target = QuestInfo.StorageQuest.Targets.Count > 0
				? QuestInfo.StorageQuest.Targets[0]
				: null;
			if (target != null)
			{
				int currentValue = QuestInfo.GetStatisticValue(target.GetStatisticId());
				_goalLabel.text = TargetExtension.GetQuestGoalDescription(target, ServerData.Storage.GetStorage());
				_progressLabel.text = Utils.F("{0}/{1}", currentValue, target.GetValue());
			}
			else
			{
				_goalLabel.text = string.Empty;
				_progressLabel.text = string.Empty;
			}
			
			var reward = QuestInfo.Reward.Items.Count > 0 ? QuestInfo.Reward.Items[0]: null;
			_rewardItem.Icon.gameObject.SetActive(reward != null);
			_rewardItem.Count.gameObject.SetActive(reward != null);
			if (reward != null)
			{
				_rewardItem.Init(reward);
			}
			// An inactive row skips subscribing here because OnEnable does it when the row is
			// shown.
			if (isActiveAndEnabled)
			{
				SubscribeToEvents();
			}
		}

		public int CompareTo(QuestPanelRow other)
		{
			// Both rows must have been through Init, since the order comes from their QuestInfo
			// values.
			return QuestInfo.CompareTo(other.QuestInfo);
		}

		[UsedImplicitly]
		public void OnTakeRewardClick()
		{
			// Any status other than Completed, including Rewarded, is handled as a plain row
			// click.
			if (QuestInfo.Status.CurrentValue != QuestInfoBase.StatusType.Completed)
			{
				CommandsStreams.Main.OnNext(EVENT_ROW_CLICK);
			}
			else
			{
				var cmd = new QuestFinishCommand(QuestInfo.Id)
				{
					OnSuccess = data => { CommandsStreams.Main.OnNext(EVENT_REWARD_TAKEN); },
					OnError = Debug.LogError
				};
				CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", cmd);
			}
		}

		private void SubscribeToEvents()
		{
			// Disposing first keeps a second Init on an enabled row from leaving the previous
			// quest's subscriptions alive.
			Utils.DisposeAndSetNull(ref _subscriptions);
			_subscriptions = new CompositeDisposable()
			{
				QuestInfo.Status.Subscribe(UpdateStatus),
				QuestInfo.Progress.Subscribe(OnProgressChanged)
			};
		}

		private void OnProgressChanged(float progressValue)
		{
			_progressBar.SetValue(progressValue, QuestInfo.GetNextProgressPercent());
		}

		private void UpdateStatus(QuestInfoBase.StatusType status)
		{
			Animator.SetInteger("RewardState", GetAnimatorState(status));
		}
		
		private static int GetAnimatorState(QuestInfoBase.StatusType status)
		{
			// Inactive and Active share state 0, Completed is 1 and Rewarded 2; any other value
			// throws.
			switch (status)
			{
				case QuestInfoBase.StatusType.Inactive:
					return 0;
				case QuestInfoBase.StatusType.Active:
					return 0;
				case QuestInfoBase.StatusType.Completed:
					return 1;
				case QuestInfoBase.StatusType.Rewarded:
					return 2;
				default:
					throw new ArgumentOutOfRangeException("status", status, null);
			}
		}		
	}
}
