/*
 * Builds one air-defense entry from a parsed JSON dictionary and the shared Storage. The
 * constructor copies the scalar fields and turns the nested "defense" hash and the three arrays
 * into typed objects. The grade letter is kept raw and is matched against Storage.WeaponsClassOlds
 * only when Grade is first read. Defense values come from the Upgrade's MinValue and Step, scaled
 * by UpgradeCnt for the cap and by the player's air-defence level for the live value.
 */
using System;
using System.Collections.Generic;


// ReSharper disable once CheckNamespace
namespace ServerData
{
    public class AirDefense: ContentEntity, IComparable, ITechProfit
    {
        public Storage Storage; public readonly int Id; public readonly string Title; public readonly string Image; public readonly string Prefab; public readonly string LowpolyPrefab; public readonly string CutScenePrefab; public readonly int Level; private readonly string _Grade; private WeaponsClassOld _GradeObj; public readonly int UpgradeCnt; public readonly Upgrade Defense; public List<Money> UpgradePrice; public List<Money> Price; public List<RestrictionType> Restrictions;
        public AirDefense(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var getValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);
            getValues.Get(out Id, "id", 0);
            // "\\n" is the two-character sequence backslash-n, so escaped newlines in the source
            // text become real line breaks; every string field below does the same.
            Title = getValues.GetString("title", String.Empty).Replace("\\n", "\n");
            Image = getValues.GetString("image", String.Empty).Replace("\\n", "\n");
            Prefab = getValues.GetString("prefab", String.Empty).Replace("\\n", "\n");
            LowpolyPrefab = getValues.GetString("lowpolyPrefab", String.Empty).Replace("\\n", "\n");
            CutScenePrefab = getValues.GetString("cutScenePrefab", String.Empty).Replace("\\n", "\n");
            getValues.Get(out Level, "level", 0);
            getValues.Get(out _Grade, "grade", String.Empty);
            getValues.Get(out UpgradeCnt, "upgradeCnt", 0);
            Defense = new Upgrade(Storage, GetHash(data, "defense"));
            UpgradePrice = (InitArrayUpgradePrice(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "upgradePrice")));
            Price = (InitArrayPrice(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "price")));
            Restrictions = (InitArrayRestrictions(storage, Assets.Scripts.Common.JsonUtils.GetList<object>(data, "restrictions")));
        }
    
        /// <summary>
        /// The match is cached in _GradeObj, but if no class has a matching Letter the cache stays
        /// null and the search runs again on every read.
        /// </summary>
        public WeaponsClassOld Grade { get { return _GradeObj ?? (_GradeObj = Assets.Scripts.Common.Utils.FindValue(Storage.WeaponsClassOlds, item => item.Letter == _Grade)); } }

        private List<Money> InitArrayUpgradePrice(Storage storage, List<object> data)
        {
            var result = new List<Money>();
            // "as" yields null rather than throwing, so an element that is not a
            // Dictionary<string, object> reaches the Money constructor as null.
            foreach (var item in data) result.Add(new Money(storage, item as Dictionary<string, object>));
            return result;
        }

        private List<Money> InitArrayPrice(Storage storage, List<object> data)
        {
            var result = new List<Money>();
            foreach (var item in data) result.Add(new Money(storage, item as Dictionary<string, object>));
            return result;
        }

        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var result = new List<RestrictionType>();
            foreach (var item in data) result.Add(new RestrictionType(storage, item as Dictionary<string, object>));
            return result;
        }
    
        /// <summary>
        /// Example: MinValue 100, Step 20 and UpgradeCnt 5 give 100 + 20*5 = 200.
        /// </summary>
        public int MaxDefense { get { return Defense.Data.MinValue + Defense.Data.Step * UpgradeCnt; } }
        /// <summary>
        /// Reads the player's level from the global user info on every call, so level 1 yields
        /// MinValue; with MinValue 100, Step 20 and level 3 the result is 100 + 20*2 = 140.
        /// </summary>
        public int CurrentDefense { get { return Defense.Data.MinValue + Defense.Data.Step * (ServerSide.UserInfo.GetUserInfo().AirDefenceLevel.CurrentValue - 1); } }
    
        public int CompareTo(object obj)
        {
            var other = obj as AirDefense;
            // Comparing other to this reverses the order, so higher Ids sort first: this.Id 3
            // against other.Id 5 returns 1. A null or non-AirDefense argument also returns 1,
            // which places this after it.
            return other != null ? other.Id.CompareTo(this.Id) : 1;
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
            return Restrictions;
        }
    }
}
