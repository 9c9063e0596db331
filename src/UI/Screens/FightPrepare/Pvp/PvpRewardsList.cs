/*
 * Shows progress through the daily PvP wins, one list item per win index. On enable it subscribes
 * to the daily wins skill, the reward list and the rating, and each change rebuilds every item. It
 * also schedules one more rebuild for late update in the current frame. OnDisable disposes the
 * subscriptions.
 */
using System.Collections.Generic;
using ServerData;
using ServerSide;
using UI.Screens.BaseMission;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.FightPrepare.Pvp
{
    [System.Obsolete]
    public class PvpRewardsList : MonoBehaviour
    {
        [SerializeField] List<PvpRewardListItem> _items;

        CompositeDisposable _subscriptions;

        void OnEnable()
        {
            var userInfo = UserInfo.GetUserInfo();
            _subscriptions = new CompositeDisposable
            {
                userInfo.GetSkill("PVP_DIALY_WINS").Subscribe(OnWinsChanged),
                userInfo.PvpRewards.Subscribe(OnRewardsChanged),
                userInfo.Rating.Subscribe(OnRatingChanged)
            };

            var action = global::Common.Scheduler.ScheduledActionFactory.CreateCurrentFrameAction(UpdateContent);
            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", action);
        }

        void OnDisable()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void UpdateContent()
        {
            var userInfo = UserInfo.GetUserInfo();

            var wins = userInfo.GetSkill("PVP_DIALY_WINS").CurrentValue;
            var listOfWins = 0;

            // Index i also equals listOfWins. With 3 items and 1 win, item 0 is completed, item 1
            // shows reward 1 as selected, and item 2 shows reward 2. The last item never shows as
            // completed, so with 5 wins items 0 and 1 are completed and item 2 shows its reward
            // unselected.
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (wins > listOfWins && i < _items.Count - 1)
                {
                    item.SetCompleted();
                }
                else
                {
                    // Past the end of the reward list, null is passed, and the item then shows
                    // only the rating.
                    var pvpReward = listOfWins < userInfo.PvpRewards.Count ? userInfo.PvpRewards[listOfWins] : null;
                    item.SetReward(pvpReward, listOfWins == wins);
                }

                listOfWins++;
            }
        }

        void OnWinsChanged(int pvpWinsCount)
        {
            UpdateContent();
        }

        void OnRewardsChanged(ReactiveListCommand listCommand, Money.MoneyStruct[] rewards)
        {
            UpdateContent();
        }

        void OnRatingChanged(int rating)
        {
            UpdateContent();
        }
    }
}
