/*
 * Holds one of the user's mines on a globe point. Initialize reads the fixed identity and
 * placement once, and Update refreshes collection times, capacity, reserve and level from server
 * dictionaries. Initialize must run before anything else, because it creates the reactive holders,
 * the attack information and a MinedCountUpdater that recomputes MinedCount from these values.
 * ForceStartBuild and ForceCollectMined change the same inputs locally between server updates.
 */
using Assets.Scripts.Common;
using ServerData;
using System;
using System.Collections.Generic;
using Yarx;
using Yarx.Subjects;
using JetBrains.Annotations;

namespace ServerSide.UserInfoComponents
{
    public class MineInfo : BaseComponentInfo, IInitializablePoint<MineInfo>, IDronePoint, IDisposable, IUserPoint
    {
        /// <summary>
        /// Owned by this mine: created in Initialize and disposed in Dispose.
        /// </summary>
        private MinedCountUpdater _minedCountUpdater;

        public MineInfo()
        {
        }

        public DronePointType Type { get { return DronePointType.Mine; } }

        public int Id { get; private set; }
        public int DepthValue { get; private set; }
        /// <summary>
        /// Read from "level" once in Initialize, while the reactive Level below is refreshed from
        /// the same key on every Update.
        /// </summary>
        public int RequiredDepthLevel { get; private set; }
        public int GlobePointId { get; private set; }
        public int PointId => GlobePointId;
        public int MoneyCode { get; private set; }

        public int Capacity { get; private set; }
        public int TotalCapacity { get; set; }
        
        
        [NotNull]
        public AttackInformation AttackInformation { get; private set; }

        [NotNull]
        public MineVisualSettings Visual { get; private set; }
        public UnityBehavior<int> Level { get; private set; }
        public UnityBehavior<int> Reserved { get; private set; }
        public UnityBehavior<int> MinedCount { get; private set; }
        /// <summary>
        /// Baseline count at StartCollectTime; MinedCountUpdater adds mining progress since then on
        /// top of it.
        /// </summary>
        public int LastCollectedCountFromServer { get; private set; }
        /// <summary>
        /// Start of the current collection period; a value later than DefaultUtcTime marks the mine
        /// as built.
        /// </summary>
        public DateTime StartCollectTime { get; private set; }
        public DateTime DestroyTime { get; private set; }
        public UnityBehavior<bool> IsMineBuilded { get; private set; }
        public bool IsMineDestroyed { get { return DestroyTime > Utils.DefaultUtcTime; } }

        /// <summary>
        /// The reactive holders and the updater must exist before Update runs, because Update
        /// pushes values into them. The final explicit recompute runs once all the inputs are set.
        /// </summary>
        public MineInfo Initialize(int id, Dictionary<string, object> data)
        {
            Id = id;
            GlobePointId = ParseInt(data, "point", 0);

            AttackInformation = new AttackInformation(GlobePointId);
            Visual = new MineVisualSettings();

            RequiredDepthLevel = ParseInt(data, "level", 0);
            DepthValue = ParseInt(data, "depth", 0);

            MoneyCode = ParseInt(data, "type", 0);

            Capacity = ParseInt(data, "value", 0);

            TotalCapacity = ParseInt(data, "valueTotal", 0);

            StartCollectTime = DateTime.MinValue;

            DestroyTime = DateTime.MinValue;

            IsMineBuilded = new UnityBehavior<bool>(false);

            Reserved = new UnityBehavior<int>(0);
            MinedCount = new UnityBehavior<int>(0);
            Level = new UnityBehavior<int>(0);

            _minedCountUpdater = new MinedCountUpdater(this);
            
            Update(data);

            _minedCountUpdater.UpdateMinedCount();

            return this;
        }

        /// <summary>
        /// Returns true when any UpdateValue call reports a change; missing keys read as 0. The
        /// attack information and IsMineBuilded are refreshed on every call and do not affect the
        /// result.
        /// </summary>
        public bool Update(Dictionary<string, object> data)
        {
            bool changed = false;
            DateTime collect = TimeManager.GetServerDate(ParseDouble(data, "start", 0));
            DateTime destroy = TimeManager.GetServerDate(ParseDouble(data, "destroyTime", 0));

            changed |= UpdateValue(StartCollectTime, collect, value => StartCollectTime = value);
            changed |= UpdateValue(DestroyTime, destroy, value => DestroyTime = value);
            changed |= UpdateValue(LastCollectedCountFromServer, ParseInt(data, "collected", 0), value => LastCollectedCountFromServer = value);
            changed |= UpdateValue(Capacity, ParseInt(data, "value", 0), value => Capacity = value);
            changed |= UpdateValue(TotalCapacity, ParseInt(data, "valueTotal", 0), value => TotalCapacity = value);

            changed |= UpdateValue(Reserved.CurrentValue, ParseInt(data, "reserved", 0), value => { Reserved.OnNext(value); });
            changed |= UpdateValue(Level.CurrentValue, ParseInt(data, "level", 0), value => { Level.OnNext(value); });

            AttackInformation.Update(data);

            IsMineBuilded.OnNext(StartCollectTime > Utils.DefaultUtcTime);

            return changed;
        }

        /// <summary>
        /// Local prediction: starts the collection clock now and marks the mine built without
        /// waiting for the server.
        /// </summary>
        public void ForceStartBuild()
        {
            StartCollectTime = TimeManager.Get().Now;
            IsMineBuilded.OnNext(true);
        }

        /// <summary>
        /// Moves the baseline to everything counted so far, restarts the clock and adds the taken
        /// amount to Reserved. The Reserved push triggers a recompute through the updater's
        /// subscription. For example, with mined 10, reserved 2 and 5 taken, the baseline becomes
        /// 12 and reserved becomes 7, so the mined count right after is 12 minus 7, or 5, when the
        /// capacities allow 12.
        /// </summary>
        public void ForceCollectMined(int takenCount)
        {
            LastCollectedCountFromServer = MinedCount.CurrentValue + Reserved.CurrentValue;
            StartCollectTime = TimeManager.Get().Now;
            Reserved.OnNext(Reserved.CurrentValue + takenCount);
        }

        /// <summary>
        /// Looks up the level entry at index RequiredDepthLevel minus 1 (level 1 is the first
        /// entry), then takes the resource whose type code equals MoneyCode.
        /// </summary>
        public List<Money> GetBuildPrice()
        {
            MinesSettings minesSettings = ServerData.Storage.GetStorage().MinesSettings;
            var reqDepthResources = minesSettings.Levels[RequiredDepthLevel - 1].Resources;

            MinesSettings.LevelsItem.Resource minesResource = reqDepthResources.Find((res) => res.Type.Code == MoneyCode);

            return minesResource.BuildPrice;
        }

        /// <summary>
        /// The capacity of the storage mine on this globe point at the given depth; 0 when no
        /// storage mine stands there.
        /// </summary>
        public int GetTotalCapacity(int depthLevel)
        {
            var mine = ServerData.Storage.GetStorage().Mines.FindValue(item => item.Sector != null && item.Sector.Id == GlobePointId);
            return mine != null ? mine.GetTotalCapacity(depthLevel) : 0;
        }

        /// <summary>
        /// After this call AttackInformation is null, so the mine must not be used again.
        /// </summary>
        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _minedCountUpdater);
            AttackInformation.Dispose();
            AttackInformation = null;
        }
    }
}
