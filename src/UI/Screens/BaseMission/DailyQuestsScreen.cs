/*
 * Lists the player's non-inactive daily quests using rows from a pool and shows when the daily set
 * renews. The first enable runs Init, which writes the renewal time and subscribes to quest list
 * and rating changes. Each change returns all rows to the pool, takes one row per non-inactive
 * quest, sorts the rows and reorders them in the container. Subscriptions last until destroy, so
 * later enables reuse them.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UI.Screens.Common;
using UI.Screens.Quests;
using ServerSide;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using UserInfoComponents = ServerSide.UserInfoComponents;

namespace UI.Screens.BaseMission
{
    [UiScreen(Type = ScreenType.DailyQuestsScreen)]
    public class DailyQuestsScreen : MonoBehaviour
    {
        public const int POOL_SIZE = 7;

        [SerializeField] private QuestPanelRow _questPanelRowPrefab;
        [SerializeField] private RectTransform _questsContainter;
        [SerializeField] private SetPhrase _timePhrase;

        private readonly List<QuestPanelRow> _questRows = new List<QuestPanelRow>();

        private MonoBehaviourPool<QuestPanelRow> _questsPool;

        private CompositeDisposable _subscriptions;

        private UserInfo _userInfo;

        private void Awake()
        {
            _questsPool = new MonoBehaviourPool<QuestPanelRow>(_questPanelRowPrefab, _questsContainter, POOL_SIZE);
        }

        private void OnEnable()
        {
            // _subscriptions stays set from the first Init until destroy, so Init runs once per
            // object.
            var needInit = _subscriptions == null;
            if (needInit)
            {
                Init(UserInfo.GetUserInfo());
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Init(UserInfo userInfo)
        {
            _userInfo = userInfo;

            // The offset in seconds between the local clock and TimeManager time moves DailyTime
            // onto the local clock: with the device 5 minutes ahead, a 12:00 renewal shows as
            // 12:05.
            var dailyQuestUpdateTime = (DateTime.Now - UserInfoComponents.TimeManager.Get().Now).TotalSeconds;
            var boundTerm = userInfo.Quests.DailyTime;
            boundTerm = boundTerm.AddSeconds(dailyQuestUpdateTime);
            _timePhrase.UpdatePhrase(boundTerm.ToShortTimeString());

            // Earlier subscriptions are disposed before being replaced, so a repeated Init does
            // not double the updates.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable
            {
                _userInfo.Quests.QuestInfos.Subscribe(OnQuestsUpdated),
                _userInfo.Rating.Subscribe(value => UpdateQuestsList())
            };
        }

        private void OnQuestsUpdated(ReactiveListCommand listCommand, UserInfoComponents.QuestInfo[] questInfos)
        {
            UpdateQuestsList();
        }

        private void UpdateQuestsList()
        {
            // Every update rebuilds the rows from scratch, so all pooled rows are released and the
            // list cleared first.
            _questsPool.ReleaseAll();
            _questRows.Clear();
            foreach (var quest in _userInfo.Quests.QuestInfos)
            {
                if (quest.Status.CurrentValue == UserInfoComponents.QuestInfoBase.StatusType.Inactive)
                {
                    continue;
                }

                var questRow = _questsPool.Take();
                _questRows.Add(questRow);
                questRow.Init(quest, true);
            }

            // Sort uses QuestPanelRow's own comparison. Moving each row to the last sibling in
            // that order makes the layout follow it.
            _questRows.Sort();
            foreach (var questRow in _questRows)
            {
                questRow.transform.SetAsLastSibling();
            }
        }
    }
}
