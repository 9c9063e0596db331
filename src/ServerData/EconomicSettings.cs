/*
 * Holds global economy settings read from one parsed JSON dictionary. Flags, time costs, discounts
 * and skill-upgrade limits are copied into readonly fields. The co-op store and two chests are
 * kept as ids and resolved through Storage.Stores and Storage.Chests on each property read.
 * StoreSlotItems is a plain list of integers taken from the storeSlotItems array with no lookup.
 */
using System;
using UnityEngine;

namespace ServerData
{
    public class EconomicSettings : ContentEntity
    {
        public Storage Storage;

        public readonly Int32 Id;
        public readonly Boolean BankEnabled;
        public readonly Int32 TimeCost;
        public readonly Int32 TimeCostMax;
        /// <summary>
        /// Read as a Boolean flag, so the JSON value here is true or false, not a number.
        /// </summary>
        public readonly Boolean PvpMultiplier;
        public readonly Int32 TechnologyDiscount;
        public readonly Int32 AnnouncedTechnologiesCount;
        private readonly Int32 _CoopStore;
        public Store CoopStore { get { return GetFrom(Storage.Stores, _CoopStore, "CoopStore"); } }
        public System.Collections.Generic.List<Int32> StoreSlotItems;
        public readonly Int32 MaxStepSkillUpgrade;
        public readonly Int32 MultiSkillUpgradeDiscount;
        private readonly Int32 _AdvChestId;
        private readonly Int32 _CitadelChest;
        /// <summary>
        /// Both chest properties return the resolved Chests object, not the stored id, and they
        /// repeat the GetFrom lookup on every read.
        /// </summary>
        public Chests AdvChestId { get { return GetFrom(Storage.Chests, _AdvChestId, "AdvChestId"); } }
        public Chests CitadelChest { get { return GetFrom(Storage.Chests, _CitadelChest, "CitadelChest"); } }

        public EconomicSettings(
            Storage storage, System.Collections.Generic.Dictionary<System.String, System.Object> data)
        {
            Storage = storage;
            var getValue = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);

            getValue.Get(out Id, "id");
            getValue.Get(out BankEnabled, "bankEnabled");
            getValue.Get(out TimeCost, "timeCost");
            getValue.Get(out TimeCostMax, "timeCostMax");
            getValue.Get(out PvpMultiplier, "pvpMultiplier");
            getValue.Get(out TechnologyDiscount, "technologyDiscount");
            getValue.Get(out AnnouncedTechnologiesCount, "announcedTechnologiesCount");
            getValue.Get(out _CoopStore, "coopStore");
            StoreSlotItems = InitArrayStoreSlotItems(storage, Assets.Scripts.Common.JsonUtils.GetList<System.Object>(data, "storeSlotItems"));
            getValue.Get(out MaxStepSkillUpgrade, "maxStepSkillUpgrade");
            getValue.Get(out MultiSkillUpgradeDiscount, "multiSkillUpgradeDiscount");
            getValue.Get(out _AdvChestId, "advChestId");
            getValue.Get(out _CitadelChest, "citadelChest");
        }

        

        /// <summary>
        /// Converts each element with CastToInt, in array order. Unlike the CoopStore and chest
        /// ids, these integers are not resolved against Storage here.
        /// </summary>
        private System.Collections.Generic.List<Int32> InitArrayStoreSlotItems(Storage storage, System.Collections.Generic.List<object> data)
        {
            var result = new System.Collections.Generic.List<Int32>();
            foreach (var item in data) result.Add(Assets.Scripts.Common.JsonUtils.CastToInt(item));
            return result;
        }
        

    }
}
