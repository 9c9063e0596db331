/*
 * Holds the client-side PvP challenge state as reactive values updated from server data.
 * UpdateData copies the point and end time when present and recomputes IsActive on every call.
 * While the challenge is active, it schedules a delayed recheck at the end time. Cooldown and
 * LastReward change only when their keys are present, and PredictedMissionBonus pairs a mission id
 * with a bonus that may be null.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Common.Scheduler;
using JetBrains.Annotations;
using ServerSide.UserInfoComponents;
using ServerData;
using Yarx.Subjects;

namespace ServerSide
{
    public class PredictedMissionBonus
    {
        public int MissionId;
        [CanBeNull]
        public Responces.BonusLogInfo Bonus;
    }
    
    public class PvpChallenge
    {
        public List<Money.MoneyStruct> LastReward { get; set; }
        
        public readonly UnityBehavior<bool> IsActive = new UnityBehavior<bool>(false);
        public readonly UnityBehavior<int> PointId = new UnityBehavior<int>(-1);
        public readonly UnityBehavior<int> TimeEnd = new UnityBehavior<int>(0);
        public readonly UnityBehavior<int> Cooldown = new UnityBehavior<int>(0);

        public void UpdateData(Dictionary<string, object> data)
        {
            if (data.ContainsKey("pvpChallenge"))
            {
                Dictionary<string, object> pvpChallenge = JsonUtils.JsonGetDict("pvpChallenge", data);
                // Missing fields fall back to -1 and 0, and either one makes the challenge
                // inactive.
                PointId.OnNext(JsonUtils.JsonGetInt("point", pvpChallenge, -1));
                TimeEnd.OnNext(JsonUtils.JsonGetInt("timeEnd", pvpChallenge, 0));
            }

            var expiryDate = Utils.CreateFromUnixTime(TimeEnd.CurrentValue);
            
            // Active only with a point set, a positive end time, and that time, read as Unix time,
            // still ahead of TimeManager's clock.
            IsActive.OnNext(PointId.CurrentValue != -1 && TimeEnd.CurrentValue > 0 && expiryDate > TimeManager.Get().Now);
            
            if(IsActive.CurrentValue)
            {
                var secondsToEnd = (expiryDate - TimeManager.Get().Now).TotalSeconds;

                // The recheck fires at the end time and reads the values current then, so IsActive
                // drops to false unless newer data moved the end time. Each active call schedules
                // one more recheck.
                IScheduledAction action = ScheduledActionFactory.CreateDelayedAction(() =>
                {
                    IsActive.OnNext(PointId.CurrentValue != -1 && TimeEnd.CurrentValue > 0 && Utils.CreateFromUnixTime(TimeEnd.CurrentValue) > TimeManager.Get().Now);
                }, (float) secondsToEnd);
                
                CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleAction", action);
            }

            if(data.ContainsKey("pvpChallengeCooldown"))
            {
                Cooldown.OnNext(JsonUtils.JsonGetInt("pvpChallengeCooldown", data, 0));
            }

            if (data.ContainsKey("challengeReward"))
            {
                Dictionary<string, object> pvpChallengeReward = JsonUtils.JsonGetHashtable("challengeReward", data);
                Storage storage = Storage.GetStorage();

                List<Money.MoneyStruct> currencies = new List<Money.MoneyStruct>();

                foreach (KeyValuePair<string, object> currencyPair in pvpChallengeReward)
                {
                    Dictionary<string, object> cur = JsonUtils.CastToDictonary(currencyPair.Value);

                    var amount = JsonUtils.JsonGetInt("amount", cur);
                    var type = JsonUtils.JsonGetInt("moneyType", cur);

                    // Entries with a non-positive type or amount are dropped, and LastReward is
                    // replaced as a whole.
                    if (type > 0 && amount > 0)
                    {
                        currencies.Add(new Money.MoneyStruct(storage, type, amount));
                    }
                }

                LastReward = currencies;
            }
        }
    }
}
