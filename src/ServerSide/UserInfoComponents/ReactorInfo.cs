/*
 * Tracks one reactor's resource accumulation. The settings for the reactor come from Storage's
 * building table and are loaded whenever ContentId changes. GetCollectedCount combines the hourly
 * income since StartCollectTime with the amount carried in Collected, capped at the reactor's
 * capacity. Server updates, forced collection and forced upgrade each reset or move these values.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;
using UnityEngine.Assertions.Must;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class ReactorInfo : BaseComponentInfo, IComparable, IDisposable
    {
        public const int REACTOR_RESOURCE_TYPE = 1;
        private const int NOT_INITIALIZED = -1;

        public UnityBehavior<DateTime> StartCollectTime { get; private set; }
        public UnityBehavior<int> ContentId { get; private set; }
        public UnityBehavior<int> Collected { get; private set; }
        public UnityBehavior<bool> IsBought { get; private set; }
        public UnityBehavior<int> Level { get; private set; }
        public ServerData.Building.Reactor ReactorSettings { get; private set; }

        private IDisposable _subscriptionOnContentUpdate;

        public ReactorInfo()
        {
            StartCollectTime = new UnityBehavior<DateTime>(Utils.DefaultUtcTime);
            ContentId = new UnityBehavior<int>(NOT_INITIALIZED);
            Level = new UnityBehavior<int>(NOT_INITIALIZED);
            Collected = new UnityBehavior<int>(0);
            IsBought = new UnityBehavior<bool>(false);
            // Any change to ContentId reloads settings, level and the bought flag; Dispose ends
            // this subscription.
            _subscriptionOnContentUpdate = ContentId.Subscribe(UpdateReactorSettings);
        }

        private void UpdateReactorSettings(int contentId)
        {
            // The -1 placeholder and ids missing from Storage leave settings, Level and IsBought
            // as they were.
            if (contentId != NOT_INITIALIZED)
            {
                var ss = ServerData.Storage.GetStorage();
                if (!ss.Buildings.ContainsKey(contentId))
                    return;


                var newProducer = ss.Buildings[contentId];
                ReactorSettings = newProducer.Meta as ServerData.Building.Reactor;
                Level.OnNext(newProducer.Level);
                // A level of 0 means not yet bought.
                IsBought.OnNext(newProducer.Level > 0);
            }
        }

        public int GetCollectedCount()
        {
            if (ReactorSettings == null)
                return 0;
            var hours = (TimeManager.Get().Now - StartCollectTime.CurrentValue).TotalHours;
            // Example: 12 per hour over 2.5 hours floors to 30, plus 5 carried gives 35, which a
            // capacity of 30 caps to 30.
            var areaCount = Mathf.FloorToInt((float) (ReactorSettings.IncomeResourcePerHour*hours)) +
                            Collected.CurrentValue;
            var res = Mathf.Min(areaCount, ReactorSettings.Capacity);
            return res;
        }

        public bool UpdateDynamicData(AmfData.CMixArray reactorData)
        {
            var dict = reactorData.Dynamic;
            bool changed = false;

            var start = TimeManager.GetServerDate(ParseDouble(dict, "start", 0));
            // The start time is set before the id, so settings reloaded by an id change are used
            // against the new start time; the results are ORed, making the return true if any of
            // the three reports a change.
            changed |= UpdateValue(StartCollectTime.CurrentValue, start, value => StartCollectTime.OnNext(value));
            changed |= UpdateValue(ContentId.CurrentValue, ParseInt(dict, "id", 0),
                value => ContentId.OnNext(value));
            changed |= UpdateValue(Collected.CurrentValue, ParseInt(dict, "collected", 0),
                value => Collected.OnNext(value));
            return changed;
        }

        public void ForceCollectResources()
        {
            // A local reset with no server call; the count starts again from zero at the current
            // time.
            Collected.OnNext(0);
            StartCollectTime.OnNext(TimeManager.Get().Now);
        }

        public void ForceUpgrade(int contentId)
        {
            // Carried output is counted with the old settings, before the id changes them; the
            // clock then restarts so it is not counted twice.
            var collected = GetCollectedCount();
            ContentId.OnNext(contentId);
            Collected.OnNext(collected);
            StartCollectTime.OnNext(TimeManager.Get().Now);
        }

        public int CompareTo(object obj)
        {
            // Returns 0 only for another ReactorInfo whose ContentId compares equal with ==; every
            // other case returns -1.
            if (!(obj is ReactorInfo)) return NOT_INITIALIZED;
            return ((ReactorInfo) obj).ContentId == ContentId ? 0 : NOT_INITIALIZED;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptionOnContentUpdate);
        }
    }
}
