/*
 * Keeps the user's stashes as a reactive list of StashInfo in a points container created with the
 * "stashes" key. Each StashInfo is filled once by Initialize from a dictionary of server data and
 * ignores later updates. Its static helpers test a raw entry for a non-empty reward and a future
 * end time without building an object. HasSentDrone queries the current user's drones each time it
 * is read.
 */
using System;
using System.Collections.Generic;

namespace ServerSide
{
    public class Stashes : UserPointsContainer<StashInfo>
    {
        private const string STASHES_KEY = "stashes";

        public Stashes()
            : base(STASHES_KEY)
        {
        }

        /// <summary>
        /// Returns the base container's Points list under a stash-specific name.
        /// </summary>
        public Yarx.Subjects.ReactiveList<StashInfo> StashInfos
        {
            get { return Points; }
        }
    }

    /// <summary>
    /// Информация о клоаке. Только для чтения
    /// </summary>
    public class StashInfo : IInitializablePoint<StashInfo>, IRewardDronePoint
    {
        public UserInfoComponents.DronePointType Type
        {
            get { return UserInfoComponents.DronePointType.Stash; }
        }

        public int Id
        {
            get; private set;
        }

        public int GlobePointId
        {
            get; private set;
        }

        /// <summary>
        /// Always the same value as GlobePointId.
        /// </summary>
        public int PointId
        {
            get { return GlobePointId; }
        }

        public DateTime TimeEnd
        {
            get; private set;
        }

        public Responces.BonusLogInfo Rewards
        {
            get; private set;
        }

        /// <summary>
        /// Nothing is cached: every read fetches the user info and asks its drones whether one was
        /// sent to this stash.
        /// </summary>
        public bool HasSentDrone
        {
            get
            {
                var userInfo = UserInfo.GetUserInfo();
                var result = userInfo.Drones.HasSendedDroneToPoint(this);
                return result;
            }
        }

        /// <summary>
        /// Reads "timeEnd" as Unix time, "point" as the globe point id and "reward" as the bonus
        /// log. It returns this, so construction and initialisation can be chained.
        /// </summary>
        public StashInfo Initialize(int id, Dictionary<string, object> stashData)
        {
            var reward = Assets.Scripts.Common.JsonUtils.JsonGetHashtable("reward", stashData);

            Id = id;
            TimeEnd = Assets.Scripts.Common.Utils.CreateFromUnixTime(Assets.Scripts.Common.JsonUtils.JsonGetInt("timeEnd", stashData));
            GlobePointId = Assets.Scripts.Common.JsonUtils.JsonGetInt("point", stashData);
            Rewards = new ServerSide.Responces.BonusLogInfo(reward);
            return this;
        }

        /// <summary>
        /// Stash data stays as Initialize left it; updates are ignored and false is reported.
        /// </summary>
        public bool Update(Dictionary<string, object> data)
        {
            return false;
        }

        /// <summary>
        /// Needs both the "reward" key and at least one entry inside it, so an empty reward
        /// dictionary counts as no reward.
        /// </summary>
        public static bool HasReward(Dictionary<string, object> stashData)
        {
            return stashData.ContainsKey("reward") && Assets.Scripts.Common.JsonUtils.JsonGetDict("reward", stashData).Count > 0;
        }

        /// <summary>
        /// A stash whose end time has not passed yet.
        /// </summary>
        public static bool HasValidTime(Dictionary<string, object> stashData)
        {
            // The comparison is strict against TimeManager's Now, so a stash whose end time equals
            // Now is already treated as expired.
            var timeEnd = Assets.Scripts.Common.Utils.CreateFromUnixTime(Assets.Scripts.Common.JsonUtils.JsonGetInt("timeEnd", stashData));
            return timeEnd > UserInfoComponents.TimeManager.Get().Now;
        }
    }
}
