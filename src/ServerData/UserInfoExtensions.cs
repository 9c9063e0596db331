/*
 * Answers questions about a player's UserInfo against the current Storage: whether given money
 * amounts are on hand, and which scientific levels unlock technologies. WeaponUpgradeSetting wraps
 * an untyped upgrade record and reads its DetailId and Elements properties by reflection.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;
using System.Linq;

namespace ServerData
{
    public static class UserInfoExtensions
    {
        public static bool HasEnoughResource(this ServerSide.UserInfo userInfo, int code, int count)
        {
            // Money codes are stored as strings, so the int code is compared in its decimal text
            // form.
            var codeString = code.ToString();
            var foundMoney = userInfo.Money.FirstOrDefault(money => money.Code == codeString);
            // A currency the player lacks counts as 0, so a count of 0 or less is always met.
            int foundValue = foundMoney != null ? foundMoney.Count.CurrentValue : 0;
            return foundValue >= count;
        }

        public static bool HasEnoughResources(this ServerSide.UserInfo userInfo, List<ServerSide.UserInfo.MoneyCount> resources)
        {
            // All returns true for an empty list.
            return resources.All(moneyCount => userInfo.HasEnoughResource(Utils.ToInt(moneyCount.Code),moneyCount.Count.CurrentValue));
        }

        public static int GetNextLevelWithTechnologies(this ServerSide.UserInfo userInfo)
        {
            int maxLevel = Storage.GetStorage().UserSettings.MaxScientificLevel;
            // Scans the levels above the current one up to maxLevel - 1; with current level 3 and
            // maximum 10 it tries 4 to 9 and returns 10 if none of them adds technologies.
            for (int i = userInfo.ScientificLevel.CurrentValue+1; i < maxLevel; i++)
            {
                var newTechs = userInfo.GetNewTechnologies(i);
                if (newTechs.Count > 0)
                {
                    return i;
                }
            }
            return maxLevel;
        }

        public static List<Technology> GetNewTechnologies(this ServerSide.UserInfo userInfo, int scienceLevel)
        {
            List<Technology> res = new List<Technology>();
            var storage = Storage.GetStorage();
            var levelInfo = storage.ScientificLevels.FindValue<int, ScientificLevels>(level => level.Level == scienceLevel);
            // An unknown level yields an empty list rather than null.
            if (levelInfo == null)
            {
                return res;
            }
            var techs = levelInfo.Technologies;
            foreach (var tech in techs)
            {
                res.Add(storage.Technologys[tech]);
            }
            return res;
        }
    }

    public class WeaponUpgradeSetting
    {
        private object _upgradeSetting;

        public WeaponUpgradeSetting(object upgradeSetting)
        {
            _upgradeSetting = upgradeSetting;
        }
        public Item Detail { get { return GetDetail(); } }
        public List<int> ElementIds { get { return GetElements().ToList().ConvertAll(item=>item.Value); } }
        private Item GetDetail()
        {
            // Read by property name, so this returns null when the wrapped type has no DetailId or
            // its value is not an Item.
            var propertyInfo = _upgradeSetting.GetType().GetProperty("DetailId");
            return propertyInfo == null ? null : propertyInfo.GetValue(_upgradeSetting, null) as Item;
        }
        private IEnumerable<KeyValuePair<Item, int>> GetElements()
        {
            var propertyInfo = _upgradeSetting.GetType().GetProperty("Elements");
            return propertyInfo == null ? null : propertyInfo.GetValue(_upgradeSetting, null) as IEnumerable<KeyValuePair<Item, int>>;
        }
    }
}
