/*
 * Models one drone slot: its level, its flight to a mine, stash or failed-terror point and back,
 * and any resources or rewards it carries. UpdateDynamicData copies server fields into the
 * properties and rebuilds the flight start time whenever the end time changes. The Force methods
 * set the same state locally from a distance and a speed. A round trip lasts distance × 2 / speed
 * hours, and FlightTo marks the arrival at the point halfway through. Start times are derived
 * through the user's point lists and the Storage drone and globe tables, which are looked up by
 * Target, TargetPointId and Level.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using ServerSide.Responces;
using AmfData;

namespace ServerSide.UserInfoComponents
{
    public class DroneInfo : BaseComponentInfo
    {
        public DroneInfo(int id, int level)
        {
            Id = id;
            Level = level;
        }

        public int Id { get; private set; }
        public int Level { get; private set; }
        public bool IsInFlight { get { return FlightEndTime > TimeManager.Get().Now; } }
        public bool IsFlightTo { get { return FlightTo > TimeManager.Get().Now; } }
        /// <summary>
        /// True once the drone has landed and carries either resources or rewards.
        /// </summary>
        public bool IsNeedUnload { get { return (ResourceCount > 0 || Rewards != null) && !IsInFlight; } }
        public DateTime FlightEndTime { get; private set; }
        public DateTime FlightTo { get; private set; }

        public BonusLogInfo Rewards { get; set; }
        public int ResourceCount { get; set; }
        public int ResourceCode { get; private set; }
        public DronePointType Target { get; private set; }
        public int TargetPointId { get; set; }

        DateTime StartFlightTime { get; set; }

        public void ForceUpdateLevel(int level)
        {
            Level = level;
        }

        public static DroneInfo Create(int id, CMixArray droneData)
		{
		    var data = droneData.Dynamic;
		    var droneInfo = new DroneInfo(id, ParseInt(data, "level", 0));
		    droneInfo.UpdateDynamicData(droneData);
		    return droneInfo;
		}

        public float GetFlightPercent()
        {
            // A drone that is not flying reports a complete flight.
            if (!IsInFlight)
                return 1;

            var currentFlightTime = TimeManager.Get().Now - StartFlightTime;
            if (IsFlightTo)
            {
                var fullFlightTime = FlightTo - StartFlightTime;
                // Outbound leg: with start at hour 0 and FlightTo at hour 5, hour 2 gives 0.4.
                return (float)(currentFlightTime.TotalSeconds / fullFlightTime.TotalSeconds);
            }
            var rewardReservationTime = (FlightEndTime - StartFlightTime).TotalSeconds / 2;
            // Return leg: half the total time counts as the outbound part. With start at hour 0
            // and end at hour 10, hour 7 gives (7 − 5) / 5 = 0.4, so the value runs from 0 to 1
            // again on the way back.
            return (float)((currentFlightTime.TotalSeconds - rewardReservationTime) / rewardReservationTime);
        }

        public string GetRemainFlightTime()
        {
            var remainFlightTime = FlightEndTime.Subtract(TimeManager.Get().Now);
            return remainFlightTime.ToGameString();
        }

        public bool UpdateDynamicData(CMixArray droneData)
        {
            var data = droneData.Dynamic;
            var isChanged = false;
            Target = DroneTargetHelper.GetDroneTarget(data);
            var droneTargetId = DroneTargetHelper.GetDroneTargetId(data, Target);
            // The result of each UpdateValue is OR-ed into isChanged, which becomes the return
            // value.
            isChanged |= UpdateValue(TargetPointId, droneTargetId, value => TargetPointId = droneTargetId);

            var flightTime = TimeManager.GetServerDate(ParseDouble(data, "flightTime", 0));
            isChanged |= UpdateValue(Level, ParseInt(data, "level", 0), value => Level = value);
            var flightChanged = UpdateValue(FlightEndTime, flightTime, value => FlightEndTime = value);
            isChanged |= flightChanged;
            isChanged |= UpdateValue(ResourceCount, ParseInt(data, "value", 0), value => ResourceCount = value);
            isChanged |= UpdateValue(ResourceCode, ParseInt(data, "moneyType", 0), value => ResourceCode = value);
            var flightToTime = TimeManager.GetServerDate(ParseDouble(data, "flightToPointTime", 0));
            isChanged |= UpdateValue(FlightTo, flightToTime, value => FlightTo = flightToTime);

            // A stash reward uses a coefficient of 1, and failed-terror data uses its own
            // failRewardCoef. When neither is present, Rewards stays as it is, and reward changes
            // never set isChanged.
            if (data.ContainsKey("stashReward"))
            {
                var stashRewardJson = JsonUtils.JsonGetHashtable("stashReward", data);
                Rewards = new BonusLogInfo(stashRewardJson, 1);
            }
            else if (data.ContainsKey("failedTerrorData"))
            {
                var stashRewardJson = JsonUtils.JsonGetHashtable("failedTerrorData", data);
                var failRewardCoef = (float) ParseDouble(stashRewardJson, "failRewardCoef", 0);
                Rewards = BonusLogInfo.TryGetBonusLogInfo("bonus", stashRewardJson, failRewardCoef);
            }

            // This runs after Target, TargetPointId and Level are parsed, because the start-time
            // lookup depends on them.
            if (flightChanged)
                UpdateStartFlightTime(FlightEndTime);
            return isChanged;
        }

        void UpdateStartFlightTime(DateTime flightEndTime)
        {
            if (!IsInFlight)
            {
                // A landed drone gets its start set equal to its end.
                StartFlightTime = flightEndTime;
                return;
            }

            GlobePoints globePoint;
            Drone droneSettings;
            GetGlobePointAndDroneSettings(out globePoint, out droneSettings);
            // Distance 30 and speed 10 give 6 hours, so an end at hour 18 gives a start at hour
            // 12.
            var timeInFlight = TimeSpan.FromHours(globePoint.Distance*2f/droneSettings.GetFlySpeed());
            StartFlightTime = flightEndTime.Subtract(timeInFlight);
        }

        void UpdateReservationEndTime(DateTime flightEndTime)
        {
            if (!IsInFlight)
                return;

            GlobePoints globePoint;
            Drone droneSettings;
            GetGlobePointAndDroneSettings(out globePoint, out droneSettings);
            // FlightTo lies one one-way leg before the end; with 30 / 10 that is 3 hours earlier.
            FlightTo = flightEndTime.Subtract(TimeSpan.FromHours(globePoint.Distance / droneSettings.GetFlySpeed()));
        }

        void GetGlobePointAndDroneSettings(out GlobePoints globePoint, out Drone droneSettings)
        {
            var storage = Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();

            globePoint = null;
            IDronePoint dronePoint = null;
            // Needs Target to be Mine, Stash or FailedTerror, with a matching point in the user's
            // lists, for GlobePointId to be read.
            if (Target == DronePointType.Mine)
            {
                dronePoint = userInfo.Mines.Points.Find(m => m.Id == TargetPointId);
            }
            if (Target == DronePointType.Stash)
            {
                dronePoint = userInfo.Stashes.Points.Find(s => s.Id == TargetPointId);
            }
            if (Target == DronePointType.FailedTerror)
            {
                dronePoint = userInfo.FailedTerrors.Points.Find(s => s.Id == TargetPointId);
            }
            globePoint = storage.GlobePoints.FindValue(someGlobePoint => someGlobePoint.Id == dronePoint.GlobePointId);
            droneSettings = storage.Drones.FindValue(drone => drone.Level == Level);
        }

        public void ForceCollectMinedResoruces(int mineId, int resourceCode, int takenCount, int distance, int speed)
        {
            ResourceCount = takenCount;
            ResourceCode = resourceCode;
            TargetPointId = mineId;
            Target = DronePointType.Mine;
            // The float factor avoids integer division: distance 5 and speed 2 give 5 hours.
            FlightEndTime = TimeManager.Get().Now.AddHours(distance*2f/speed);
            // The end time is set first because both derived times are computed back from it.
            UpdateReservationEndTime(FlightEndTime);
            UpdateStartFlightTime(FlightEndTime);
        }

        public void ForceUpdateFlight(int distance, int speed, int targetId, DronePointType type, DateTime time)
        {
            TargetPointId = targetId;
            Target = type;
            FlightEndTime = time.AddHours(distance*2f/speed);
            // The cast keeps the half: distance 5 and speed 2 give FlightTo 2.5 hours after the
            // start and FlightEndTime 5 hours after it.
            FlightTo = time.AddHours((float)distance/speed);
            StartFlightTime = time;
        }
    }
}
