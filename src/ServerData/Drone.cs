/*
 * Parses a drone definition and computes its effective speed and capacity from the current user's
 * skills. GetModifiedSpeed and GetModifiedCapacity read skill values from the UserInfo singleton
 * as percentage bonuses. GetFlySpeed further scales the modified speed by the mines settings speed
 * multiplier.
 */
using Assets.Scripts.Common;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Assets.Scripts.ServerData;
using ServerSide;

namespace ServerData
{
    public class Drone : ContentEntity, ITechProfit
    {
        public Storage Storage;
        #region VAR
        public readonly int Id;
        public readonly String Title;
        public readonly String BigIconPrefab;
        public readonly String SmallIconPrefab;
        public readonly int Level;
        /// <summary>
        /// Speed and Capacity are base values before any skill bonus.
        /// </summary>
        public readonly float Speed;
        public readonly float Capacity;
        public List<RestrictionType> Restrictions;
        public readonly TimeSpan Duration;
        public List<Money> Price;
        public readonly int Order;
        #endregion

        public Drone(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            #region INIT
            var JsonGet = new JsonUtils.GetValues(data: data);
            JsonGet.Get(out Id, "id");
            Title = JsonGet.GetString("title").Replace(@"\n", "\n");
            BigIconPrefab = JsonGet.GetString("bigIconPrefab").Replace(@"\n", "\n");
            SmallIconPrefab = JsonGet.GetString("smallIconPrefab").Replace(@"\n", "\n");
            JsonGet.Get(out Level, "level");
            JsonGet.Get(out Speed, "speed");
            JsonGet.Get(out Capacity, "capacity");
            Restrictions = InitArrayRestrictions(storage, JsonUtils.GetList<object>(data, "restrictions"));
            // Duration is stored in seconds and defaults to zero when the key is missing.
            Duration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("duration", data, 0));
            Price = InitArrayPrice(storage, JsonUtils.GetList<object>(data, "price"));
            JsonGet.Get(out Order, "order");
            #endregion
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
            // Returns the stored list itself, so changes made by callers affect this drone.
            return Restrictions;
        }
        public float GetFlySpeed()
        {
            // Example: a modified speed of 6 with a multiplier of 2 gives 12.
            return GetModifiedSpeed()*Storage.GetStorage().MinesSettings.SpeedMultiplier;
        }
        public float GetModifiedSpeed()
        {
            // Reads the skill on every call, so the result follows skill changes without caching.
            var skillVal = UserInfo.GetUserInfo().GetSkill("DRONE_SPEED").CurrentValue;
            // The skill value is a percent bonus. Example: skill 20 and Speed 5 give 1.2 * 5 = 6.
            var droneSpeedModifier = 1f + (skillVal/100f);
            return droneSpeedModifier*Speed;
        }
        public int GetModifiedCapacity()
        {
            var allyInfoSkill = UserInfo.GetUserInfo().GetSkill("DRONE_CAPACITY");
            var val = Capacity * (1d + (allyInfoSkill.CurrentValue / 100d));
            // Rounding to five decimals before the int cast trims tiny floating errors, so
            // 11.9999999 becomes 12. Real fractions still truncate: Capacity 10 with skill 15
            // gives 11.5, then 11.
            return (int)Math.Round(val, 5);
        }

        #region Initialization

        private List<RestrictionType> InitArrayRestrictions(Storage storage, List<object> data)
        {
            var arr = new List<RestrictionType>();
            foreach (object item in data)
            {
                arr.Add(new RestrictionType(storage, item as Dictionary<string, object>));
            }
            return arr;
        }

        private List<Money> InitArrayPrice(Storage storage, List<object> data)
        {
            var arr = new List<Money>();
            foreach (object item in data)
            {
                arr.Add(new Money(storage, item as Dictionary<string, object>));
            }
            return arr;
        }


        #endregion
        
    }
}
