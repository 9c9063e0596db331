/*
 * Controls the quest panel on the globe view, which is either collapsed to a single quest row or
 * opened to list all quests. Globe show/hide events decide visibility, and a quests task must
 * exist for the panel to be visible. While the panel is enabled, row clicks toggle it and quest
 * updates redraw the rows. Opening is delayed by at least one frame and for as long as a terror
 * point animation runs; closing happens at once. Other code can ask whether the panel is open
 * through IsOpened, which goes through the event stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UnityEngine;
using Assets.Scripts.Common;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Quests
{
	[RequireComponent(typeof(Animator))]
	public class QuestPanel : MonoBehaviour
	{
		public const string EVENT_GET_IS_OPENED = "QuestPanel.EventGetIsOpened";
		[SerializeField] private ContainerManager _rowsContainer;
		[SerializeField] private SetPhrase _timePhrase;
		
		/// <summary>
		/// Lives from Awake to OnDestroy, so globe and terror point events are handled even while
		/// the panel is inactive.
		/// </summary>
		private CompositeDisposable _subscriptions;
		/// <summary>
		/// Exists only while the panel is enabled.
		/// </summary>
		private CompositeDisposable _activeSubscriptions;
		private Animator _animator;
		private bool _isOpened;
		/// <summary>
		/// Set while a terror point animation runs; OpenPanel waits for it to clear.
		/// </summary>
		private bool _locked;

		private void Awake()
		{
			_animator = GetComponent<Animator>();
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", OnGlobeShow),
				CommandsStreams.Main.Subscribe("GlobeUIController.globeHide", OnGlobeHide),
				CommandsStreams.Main.Subscribe<Action<bool>>(EVENT_GET_IS_OPENED, OnGetIsOpened),
				CommandsStreams.Main.Subscribe("TerrorPoint.terrorPointAnimStarted", () => { _locked = true; }),
				CommandsStreams.Main.Subscribe("TerrorPoint.terrorPointAnimFinished", () => { _locked = false; })
			};
			// Starts hidden until the globe is shown.
			gameObject.SetActive(false);
		}

		private void OnGetIsOpened(Action<bool> callback)
		{
			callback.Invoke(_isOpened);
		}

		private void OnDestroy()
		{
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		private void OnEnable()
		{
			var userInfo = UserInfo.GetUserInfo();
			// The gap in seconds between the local clock and the time manager's clock, used to
			// move the server daily reset time into local time. For example, a local clock one
			// hour ahead shifts the shown time by one hour.
			var totalSecodns = (DateTime.Now - ServerSide.UserInfoComponents.TimeManager.Get().Now).TotalSeconds;
			var time = userInfo.Quests.DailyTime.AddSeconds(totalSecodns);
			_timePhrase.UpdatePhrase(time.ToShortTimeString());
			
			_activeSubscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe("QuestPanelRow.eventRowClick", OnOpenClick),
				CommandsStreams.Main.Subscribe("Quests.EventQuestsUpdated", UpdateQuests)
			};
			// Re-applies the saved open state so the animator and rows match it after re-enabling.
			SetOpened(_isOpened);
		}

		private void OnDisable()
		{
			Utils.DisposeAndSetNull(ref _activeSubscriptions);
		}

		private void OnGlobeShow()
		{
			var storage = Storage.GetStorage();
			var userInfo = UserInfo.GetUserInfo();
			var showPanel = userInfo.Tasks.TaskInfos.Find(item => item.Id == storage.QuestsSettings.Task.Id) != null;
			// Activating the object runs OnEnable first, which applies the previous open state
			// before the one worked out below.
			gameObject.SetActive(showPanel);

			// The panel opens expanded when any quest is completed.
			var isOpened = UserInfo.GetUserInfo().Quests.QuestInfos.Find(quest => quest.Status.CurrentValue == QuestInfoBase.StatusType.Completed) != null;
			SetOpened(isOpened);
		}

		private void OnGlobeHide()
		{
			// Reset so the panel starts collapsed the next time it is enabled without a globe
			// show.
			_isOpened = false;
			gameObject.SetActive(false);
		}

		private void UpdateQuests()
		{
			var list = _isOpened ? GetOpenedQuests() : GetClosedQuests();
			_rowsContainer.Clear();
			_rowsContainer.FillWithItems(list, (questInfo, go) =>
			{
				if (questInfo != null)
				{
					go.GetComponent<QuestPanelRow>().Init(questInfo, _isOpened);
				}
			});
		}

		private static List<QuestInfo> GetOpenedQuests()
		{
			var userInfo = UserInfo.GetUserInfo();
			var quests = userInfo.Quests.QuestInfos.ToList();
			// Sorting uses QuestInfo's own comparison.
			quests.Sort();

			return quests;
		}

		private static List<QuestInfo> GetClosedQuests()
		{
			var userInfo = UserInfo.GetUserInfo();
			var quests = userInfo.Quests.QuestInfos.ToList();
			quests.Sort();

			// The collapsed view shows one quest. Starting from the first sorted quest, each later
			// non-rewarded quest replaces it if it has more progress or if the current pick is
			// rewarded. For example, [A rewarded, B at 2, C at 4] gives B, then C. With no quests
			// the list holds a single null, which the row filler skips.
			var selectedQuest = quests.Count > 0 ? quests[0] : null;
			for (var i = 1; i < quests.Count; i++)
			{
				var quest = quests[i];
				if (quest.Status.CurrentValue == QuestInfoBase.StatusType.Rewarded)
				{
					continue;
				}

				if (selectedQuest.Progress.CurrentValue < quest.Progress.CurrentValue 
				    || selectedQuest.Status.CurrentValue == QuestInfoBase.StatusType.Rewarded)
				{
					selectedQuest = quest;
				}
			}

			return new List<QuestInfo> {selectedQuest};
		}
		
		[UsedImplicitly]
		public void OnOpenClick()
		{
			SetOpened(!_isOpened);
		}

		private void SetOpened(bool opened)
		{
			// The open state, the animator, the rows and the map refresh are applied together in
			// one action, so the panel never shows the new state with old rows.
			Action openAction = () =>
			{
				_isOpened = opened;
				_animator.SetBool("isOpened", _isOpened);
				UpdateQuests();
				CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
			};

			if (!opened)
			{
				openAction.Invoke();
			}
			else
			{
				StartCoroutine(OpenPanel(openAction));
			}
		}

		private IEnumerator OpenPanel(Action action)
		{
			yield return null; //wait 1 frame to prevent panel overlaping with terror point transfer window
			while (_locked)
			{
				yield return null;
			}
			action.SafeInvoke();
		}
		
		public static bool IsOpened()
		{
			var result = false;
			// The result is read right after OnNext returns, so only a callback run during that
			// call changes it; otherwise false is returned.
			CommandsStreams.Main.OnNext(EVENT_GET_IS_OPENED, (Action<bool>) (value =>
			{
				result = value;
			}));
			return result;
		}
	}
}
