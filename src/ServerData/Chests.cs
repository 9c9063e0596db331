/*
 * Defines a chest's configuration as read from a JSON dictionary: sprites and layout, open price,
 * cooldown, normal and super roll queues, and a behaviour section whose shape depends on its
 * "choice" string. The constructor copies the scalars and builds each nested hash into its own
 * nested class. CreateBehaviourType picks one of three behaviour classes and, as a side effect,
 * records the pick in BehaviourTypeType and Choice. The BehaviourIs* and BehaviourAs* pairs let
 * callers test the recorded kind and cast the stored object, and both queue settings expose their
 * groups through IGroupItem so they can be handled alike.
 */
using System;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class Chests: ContentEntity
    {
        /// <summary>
        /// BehaviourTypeType, Choice and Behaviour are not readonly because CreateBehaviourType
        /// sets them, not the constructor body.
        /// </summary>
        public Storage Storage; public readonly int Id; public readonly string Title; public readonly string ChestSprite; public readonly string RewardSprite; public readonly string SlotSprite; public readonly Rect RectSettings; public readonly string PrefabPath; public readonly bool Available; public readonly bool ShowInBank; public BehaviourTypeE BehaviourTypeType; public string Choice; public object Behaviour; public readonly Money OpenPrice; public readonly TimeSpan Cooldown; public readonly OpenByEventE OpenByEvent; public readonly SettingsNormalQueue QueueNormal; public readonly SettingsQueue QueueSuper; public readonly RollEvery RollSuperQueue; public readonly RollEverySuper RollSuperQueueCnt; public readonly DateTime ForceUpdateTime; public readonly int Order;
        public Chests(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            Title = getValues.GetString("title", String.Empty).Replace("\\n", "\n");
            ChestSprite = getValues.GetString("chestSprite", String.Empty).Replace("\\n", "\n");
            RewardSprite = getValues.GetString("rewardSprite", String.Empty).Replace("\\n", "\n");
            SlotSprite = getValues.GetString("slotSprite", String.Empty).Replace("\\n", "\n");
            RectSettings = new Rect(storage, GetHash(data, "rectSettings"));
            PrefabPath = getValues.GetString("prefabPath", String.Empty).Replace("\\n", "\n");
            getValues.Get(out Available, "available", false);
            getValues.Get(out ShowInBank, "showInBank", false);
            // This call fills Choice and BehaviourTypeType as well as Behaviour, so the
            // BehaviourIs* checks only mean something after construction has passed this line.
            Behaviour = CreateBehaviourType(storage, GetHash(data, "behaviour"));
            OpenPrice = new Money(Storage, GetHash(data, "openPrice"));
            // The source value is in whole minutes, so 90 becomes a TimeSpan of 1 hour 30 minutes;
            // 0 is the fallback given to JsonGetIntAlways.
            this.Cooldown = TimeSpan.FromMinutes(Assets.Scripts.Common.JsonUtils.JsonGetIntAlways("cooldown", data, 0));
            // OpenByEventE.None is the default handed to ParseEnum.
            OpenByEvent = Assets.Scripts.Common.JsonUtils.ParseEnum(data, "openByEvent", OpenByEventE.None);
            QueueNormal = new SettingsNormalQueue(storage, GetHash(data, "queueNormal"));
            QueueSuper = new SettingsQueue(storage, GetHash(data, "queueSuper"));
            RollSuperQueue = new RollEvery(storage, GetHash(data, "rollSuperQueue"));
            RollSuperQueueCnt = new RollEverySuper(storage, GetHash(data, "rollSuperQueueCnt"));
            // The value is read as a double and passed to CreateFromUnixTime, with 0 as the
            // default given to JsonGetDouble.
            ForceUpdateTime = Assets.Scripts.Common.Utils.CreateFromUnixTime(Assets.Scripts.Common.JsonUtils.JsonGetDouble("forceUpdateTime", data, 0));
            getValues.Get(out Order, "order", 0);
        }

        private object CreateBehaviourType(Storage storage, Dictionary<string, object> data)
        {
            // Without a "choice" key this returns null and leaves BehaviourTypeType at its
            // default, Available (value 0), so BehaviourIsAvailable reports true while
            // BehaviourAsAvailable returns null.
            if (!data.ContainsKey("choice")) return null;
            // The direct cast throws InvalidCastException if the stored value is not a string.
            var type = (string) data["choice"];
            this.Choice = type;
            if (type == "available") { BehaviourTypeType = BehaviourTypeE.Available; return new Empty(storage, data); }
            if (type == "conditions") { BehaviourTypeType = BehaviourTypeE.Conditions; return new StructConditions(storage, data); }
            if (type == "event") { BehaviourTypeType = BehaviourTypeE.Event; return new StructEvent(storage, data); }
            // An unrecognised choice is still saved in Choice, but Behaviour becomes null and
            // BehaviourTypeType keeps its default.
            return null;
        }

        public virtual bool BehaviourIsAvailable() { return BehaviourTypeType == BehaviourTypeE.Available; } 
        public virtual bool BehaviourIsConditions() { return BehaviourTypeType == BehaviourTypeE.Conditions; } 
        public virtual bool BehaviourIsEvent() { return BehaviourTypeType == BehaviourTypeE.Event; } 
        /// <summary>
        /// Each BehaviourAs* accessor uses "as", so it returns null instead of throwing when the
        /// stored object is of another kind; check the matching BehaviourIs* first.
        /// </summary>
        public virtual Empty BehaviourAsAvailable() { return Behaviour as Empty; } 
        public virtual StructConditions BehaviourAsConditions() { return Behaviour as StructConditions; } 
        public virtual StructEvent BehaviourAsEvent() { return Behaviour as StructEvent; } 
        public enum BehaviourTypeE { Available, Conditions, Event }
        /// <summary>
        /// None is pinned to int.MaxValue, which keeps it apart from video at 0.
        /// </summary>
        public enum OpenByEventE { video, None = 2147483647 }
        /// <summary>
        /// Holds three float layout values, each defaulting to 0. Because it is nested, the type is
        /// Chests.Rect.
        /// </summary>
        public class Rect: ContentEntity
        {
            public Storage Storage; public readonly float AnchoredPositionX; public readonly float SizeDeltaX; public readonly float SizeDeltaY;
            public Rect(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out AnchoredPositionX, "anchoredPositionX", (float) 0);
                getValues.Get(out SizeDeltaX, "sizeDeltaX", (float) 0);
                getValues.Get(out SizeDeltaY, "sizeDeltaY", (float) 0);
            }
        }
        /// <summary>
        /// Carries no data besides Storage and stands for the "available" behaviour, for which
        /// nothing more is configured.
        /// </summary>
        public class Empty: ContentEntity
        {
            public Storage Storage; 
            public Empty(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            }
        }
        /// <summary>
        /// Behaviour for the "conditions" choice: two level thresholds plus an item id, which is
        /// resolved through Storage.Items on each read of DissapearItemId.
        /// </summary>
        public class StructConditions: ContentEntity
        {
            public Storage Storage; public readonly int AppearLevel; public readonly int DissapearLevel; private readonly int _DissapearItemId;
            public StructConditions(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out AppearLevel, "appearLevel", 0);
                getValues.Get(out DissapearLevel, "dissapearLevel", 0);
                getValues.Get(out _DissapearItemId, "dissapearItemId", 0);
            }
        
            public Item DissapearItemId { get { return this.GetFrom(Storage.Items, _DissapearItemId, "DissapearItemId"); } }
        }
        /// <summary>
        /// Behaviour for the "event" choice: an event id resolved through Storage.Events on each
        /// read, plus a list of variants that each hold a count and a Free flag.
        /// </summary>
        public class StructEvent: ContentEntity
        {
            public Storage Storage; private readonly int _EventId; public List<StructVariant> Variants;
            public StructEvent(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out _EventId, "eventId", 0);
                Variants = InitArrayVariants(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "variants"));
            }
        
            public Events EventId { get { return this.GetFrom(Storage.Events, _EventId, "EventId"); } }
            private List<StructVariant> InitArrayVariants(Storage storage, List<object> data)
            {
                var result = new List<StructVariant>();
                foreach (var item in data) result.Add(new StructVariant(storage, item as Dictionary<string, object>));
                return result;
            }
            public class StructVariant: ContentEntity
            {
                public Storage Storage; public readonly int Count; public readonly bool Free;
                public StructVariant(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                    getValues.Get(out Count, "count", 0);
                    getValues.Get(out Free, "free", false);
                }
            }
        }
        /// <summary>
        /// Settings for QueueNormal: a length and a list of groups, each with an id, min, max and a
        /// StartFrom value.
        /// </summary>
        public class SettingsNormalQueue: ContentEntity
        {
            public Storage Storage; public readonly int Length; public List<GroupItems> Groups;
            public SettingsNormalQueue(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out Length, "length", 0);
                Groups = InitArrayGroups(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "groups"));
            }

            private List<GroupItems> InitArrayGroups(Storage storage, List<object> data)
            {
                var result = new List<GroupItems>();
                foreach (var item in data) result.Add(new GroupItems(storage, item as Dictionary<string, object>));
                return result;
            }
            /// <summary>
            /// IGroupItem is implemented explicitly, so Id, Min and Max are reachable through the
            /// interface while StartFrom is only on the concrete type.
            /// </summary>
            public class GroupItems: ContentEntity, IGroupItem
            {
                public Storage Storage; public readonly string Id; public readonly int Min; public readonly int Max; public readonly int StartFrom;
                public GroupItems(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                    Id = getValues.GetString("id", String.Empty).Replace("\\n", "\n");
                    getValues.Get(out Min, "min", 0);
                    getValues.Get(out Max, "max", 0);
                    getValues.Get(out StartFrom, "startFrom", 0);
                }

                string IGroupItem.Id => Id;

                int IGroupItem.Min => Min;

                int IGroupItem.Max => Max;
            }
        }
        /// <summary>
        /// Has the same shape as SettingsNormalQueue but is a separate type used for QueueSuper.
        /// Its GroupItems is also a distinct class, so the two kinds of group can only be mixed
        /// through IGroupItem.
        /// </summary>
        public class SettingsQueue: ContentEntity
        {
            public Storage Storage; public readonly int Length; public List<GroupItems> Groups;
            public SettingsQueue(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out Length, "length", 0);
                Groups = InitArrayGroups(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "groups"));
            }

            private List<GroupItems> InitArrayGroups(Storage storage, List<object> data)
            {
                var result = new List<GroupItems>();
                foreach (var item in data) result.Add(new GroupItems(storage, item as Dictionary<string, object>));
                return result;
            }
            public class GroupItems: ContentEntity, IGroupItem
            {
                public Storage Storage; public readonly string Id; public readonly int Min; public readonly int Max; public readonly int StartFrom;
                public GroupItems(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                    Id = getValues.GetString("id", String.Empty).Replace("\\n", "\n");
                    getValues.Get(out Min, "min", 0);
                    getValues.Get(out Max, "max", 0);
                    getValues.Get(out StartFrom, "startFrom", 0);
                }

                string IGroupItem.Id => Id;

                int IGroupItem.Min => Min;

                int IGroupItem.Max => Max;
            }
        }
        /// <summary>
        /// A shared view over both queues' group entries that exposes only Id, Min and Max.
        /// </summary>
        public interface IGroupItem
        {
            string Id { get; }

            int Min { get; }

            int Max { get; }
        }
        /// <summary>
        /// A min/max pair read from the rollSuperQueue hash, each defaulting to 0.
        /// </summary>
        public class RollEvery: ContentEntity
        {
            public Storage Storage; public readonly int Min; public readonly int Max;
            public RollEvery(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out Min, "min", 0);
                getValues.Get(out Max, "max", 0);
            }
        }
        /// <summary>
        /// Has the same fields as RollEvery but is read from rollSuperQueueCnt and kept as its own
        /// type.
        /// </summary>
        public class RollEverySuper: ContentEntity
        {
            public Storage Storage; public readonly int Min; public readonly int Max;
            public RollEverySuper(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
                getValues.Get(out Min, "min", 0);
                getValues.Get(out Max, "max", 0);
            }
        }
    }
}
