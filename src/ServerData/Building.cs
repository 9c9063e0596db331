/*
 * Parses a building definition from a server data dictionary: display strings, level requirements,
 * price, restrictions, bonuses and a typed meta block. The "choice" string in the meta block
 * selects one of the nested payload types (Empty, Reactor or Warehouse) and sets BuildingTypeType,
 * which the MetaIs and MetaAs helpers read back. The technology requirement is stored as an id and
 * resolved against Storage.Technologys on each access. GetRestrictions turns that requirement into
 * a single technology restriction. Buildings order by Id.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Assets.Scripts.ServerData;
using Network.Client;

namespace ServerData
{
    public class Building : ContentEntity, IComparable<Building>, IComparable, ITechProfit
    {
        public Storage Storage;
        #region VAR
        public readonly int Id;
        public readonly String Picture;
        public readonly String Title;
        public readonly String Description;
        public readonly int Level;
        public readonly int UserLevel;
        readonly int _TechnologyId;
        public List<Money> Price;
        public List<RestrictionType> Restrictions;
        //Meta
        public enum BuildingTypeE
        {
	        InDevelopment,
            Collider,
            Reactor,
            Storage
        }
        public BuildingTypeE BuildingTypeType;
        public String Choice;
        public object Meta;
        #endregion

        public Building(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            #region INIT
            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            // Replace turns literal backslash-n sequences from the data into real line breaks;
            // title and description get the same treatment.
            Picture = JsonGet.GetString("picture").Replace(@"\n", "\n");
            Title = JsonGet.GetString("title").Replace(@"\n", "\n");
            Description = JsonGet.GetString("description").Replace(@"\n", "\n");
            JsonGet.Get(out Level, "level");
            JsonGet.Get(out UserLevel, "userLevel");
            JsonGet.Get(out _TechnologyId, "technologyId");
            // List fields are built from the data arrays and keep their original order.
            Price = InitArrayPrice(storage, JsonUtils.GetList<object>(data, "price"));
            Restrictions = InitArrayRestrictions(storage, JsonUtils.GetList<object>(data, "restrictions"));
            // Meta is parsed before Bonus, and CreateBuildingType fills Choice and
            // BuildingTypeType as side effects.
            Meta = CreateBuildingType(storage, GetHash(data, "meta"));
            #endregion
            Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
        }
        /// <summary>
        /// Orders buildings by Id ascending; other must not be null.
        /// </summary>
        public int CompareTo(Building other)
        {
            return Id.CompareTo(other.Id);
        }
        public int CompareTo(object obj)
        {
            var otherBuilding = obj as Building;
            // A null or non-Building argument makes this return -1, ranking this building before
            // it.
            return otherBuilding != null ? Id.CompareTo(otherBuilding.Id) : -1;
        }

        public int GetId()
        {
            return Id;
        }

        public string GetTitle()
        {
            return Title;
        }

        public List<RestrictionType> GetRestrictions()
        {
            // Builds a fresh list from the technology requirement alone; the parsed Restrictions
            // field is not included.
            List<RestrictionType> restrictions = new List<RestrictionType>();

            // TechnologyId resolves through GetFrom. A zero or negative id gives an empty list
            // with no log, while an unknown positive id logs an error and also gives an empty
            // list.
            if (TechnologyId != null)
            {
                var techRes = new RestrictionType.Restriction.ConditionStruct.TechnologyRestriction(Storage, TechnologyId.Id);
                var condition = new RestrictionType.Restriction.ConditionStruct(Storage, techRes, RestrictionType.Restriction.ConditionStruct.ConditionTypesE.Technology);
                var conditions = new List<RestrictionType.Restriction.ConditionStruct> { condition };
                // Wraps the single technology condition in an and-restriction; with one condition
                // there is nothing else for the and to combine.
                var restriction = new RestrictionType.Restriction(Storage, conditions, RestrictionType.Restriction.ConditionCheckTypesE.and);
                var restrictionType = new RestrictionType(Storage, restriction);
                restrictions.Add(restrictionType);
            }

            return restrictions;
        }

        #region Properties
        public Technology TechnologyId
        {
            // Looked up on every read rather than cached, so it reflects the current contents of
            // Storage.Technologys.
            get { return GetFrom(Storage.Technologys, this._TechnologyId, "TechnologyId"); }
        }
        #endregion

        #region Initialization
        private List<Money> InitArrayPrice(Storage storage, List<object> data)
        {
            var arr = new List<Money>();
            foreach (object item in data)
            {
                // An entry that is not a dictionary reaches the Money constructor as null.
                arr.Add(new Money(storage, item as Dictionary<string, object>));
            }
            return arr;
        }

        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var arr = new List<RestrictionType>();
            foreach (object item in data)
            {
                arr.Add(new RestrictionType(storage, item as Dictionary<string, object>));
            }
            return arr;
        }


        #endregion
        #region Meta
        private object CreateBuildingType(Storage storage, Dictionary<string, object> data)
        {
            // Without a choice key, Meta is null and BuildingTypeType keeps its default
            // InDevelopment, so MetaIsInDevelopment returns true. An unrecognised choice behaves
            // the same way, except that Choice is recorded.
            if (!data.ContainsKey("choice")) return null;
            // The cast throws if the choice value is not a string.
            String type = (String) data["choice"];
            Choice = type;
            switch (type)
            {
                case "inDevelopment":
                    {
                        BuildingTypeType = BuildingTypeE.InDevelopment;
                        // inDevelopment and collider both carry an Empty payload; only
                        // BuildingTypeType tells them apart.
                        return new Empty(storage, data);
                    }
                case "collider":
                    {
                        BuildingTypeType = BuildingTypeE.Collider;
                        return new Empty(storage, data);
                    }
                case "reactor":
                    {
                        BuildingTypeType = BuildingTypeE.Reactor;
                        return new Reactor(storage, data);
                    }
                case "storage":
                    {
                        BuildingTypeType = BuildingTypeE.Storage;
                        return new Warehouse(storage, data);
                    }
                default:
                    {
                        return null;
                    }
            }

        }
        #region rc
        /// <summary>
        /// These checks read BuildingTypeType rather than Meta, so they still answer when Meta is
        /// null.
        /// </summary>
        public virtual bool MetaIsInDevelopment()
        {
            return BuildingTypeType == BuildingTypeE.InDevelopment;
        }
        public virtual bool MetaIsCollider()
        {
            return BuildingTypeType == BuildingTypeE.Collider;
        }
        public virtual bool MetaIsReactor()
        {
            return BuildingTypeType == BuildingTypeE.Reactor;
        }
        public virtual bool MetaIsStorage()
        {
            return BuildingTypeType == BuildingTypeE.Storage;
        }

        /// <summary>
        /// This method and MetaAsCollider both cast to Empty; each as-cast returns null when Meta
        /// holds a different payload type.
        /// </summary>
        public virtual Empty MetaAsInDevelopment()
        {
            return Meta as Empty;
        }
        public virtual Empty MetaAsCollider()
        {
            return Meta as Empty;
        }
        public virtual Reactor MetaAsReactor()
        {
            return Meta as Reactor;
        }
        public virtual Warehouse MetaAsStorage()
        {
            return Meta as Warehouse;
        }
        #endregion


        #endregion

        public List<Bonus> Bonus;
        /// <summary>
        /// Follows the same pattern as the other InitArray helpers: one Bonus per list entry, in
        /// list order.
        /// </summary>
        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            var arr = new List<Bonus>();
            foreach (object item in data)
            {
                arr.Add(new Bonus(storage, item as Dictionary<string, object>));
            }
            return arr;
        }


        #region Types
        public class Warehouse : ContentEntity
        {
            public Storage Storage;
            #region VAR
            /// <summary>
            /// Holds one entry per money type the warehouse can hold, parsed from the resources
            /// list.
            /// </summary>
            public List<StorageResource> Resources;

            public bool IsCapacityOverflow(int moneyCode, int moneyCount)
            {
                // Matches the first resource whose MoneyType code equals moneyCode. Example: with
                // capacity 500, a count of 501 overflows and 500 does not. A money code with no
                // resource entry never overflows.
                var item = Resources.Find(resource => resource.MoneyType.Code == moneyCode);
                return item != null && moneyCount > item.Capacity;
            }

            #endregion

            public Warehouse(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                Resources = InitArrayResources(storage, JsonUtils.GetList<object>(data, "resources"));
                #endregion
            }




            #region Initialization

            private List<StorageResource> InitArrayResources(Storage storage, List<object> data)
            {
                var arr = new List<StorageResource>();
                foreach (object item in data)
                {
                    arr.Add(new StorageResource(storage, item as Dictionary<string, object>));
                }
                return arr;
            }


            #endregion

            #region Types
            public class StorageResource : ContentEntity
            {
                public Storage Storage;
                #region VAR
                readonly int _MoneyType;
                public readonly int Capacity;
                #endregion

                public StorageResource(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    #region INIT
                    var JsonGet = new JsonUtils.GetValues(data: data);
                    // The money type is kept as a code and resolved through MoneyType on each
                    // read.
                    JsonGet.Get(out _MoneyType, "moneyType");
                    JsonGet.Get(out Capacity, "capacity");
                    #endregion
                }

                #region Properties
                public MoneyType MoneyType
                {
                    get
                    {
                        // Scans every money type and matches on Code, not on the dictionary key;
                        // returns null if no code matches.
                        foreach (var item in Storage.MoneyTypes)
                        {
                            if (item.Value.Code == _MoneyType)
                                return item.Value;
                        }
                        return null;
                    }
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Payload for meta choices that carry no settings of their own.
        /// </summary>
        public class Empty : ContentEntity
        {
            public Storage Storage;
            #region VAR
            #endregion

            public Empty(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                #endregion
            }
        }
        public class Reactor : ContentEntity
        {
            public Storage Storage;
            #region VAR
            public readonly int IncomeResourcePerHour;
            public readonly int Capacity;
            #endregion

            public Reactor(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                #region INIT
                var JsonGet = new JsonUtils.GetValues(data: data);
                // Both values are read as plain integers from the meta hash, with no unit
                // conversion here.
                JsonGet.Get(out IncomeResourcePerHour, "incomeResourcePerHour");
                JsonGet.Get(out Capacity, "capacity");
                #endregion
            }
        }
        #endregion
        
    }
}
