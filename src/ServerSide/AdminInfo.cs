/*
 * Central table of currency codes with helpers built on it: classifying a code as common or
 * weapon-experience money, choosing the experience currency for a weapon kind, pricing a wait in
 * gems, and holding phrase names for warehouse limit messages. The enums share numeric values, so
 * CommonMoneyCodes and WeaponExpMoneyCodes are subsets of MoneyCodes with the same numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using ServerData;
using UnityEngine;

namespace ServerSide
{
    public class AdminInfo
    {
        //НЕ МЕНЯТЬ ЗНАЧЕНИЯ!
        public enum MoneyCodes
        {
            /// <summary>
            /// Values are not in numeric order and leave gaps at 5 and 9.
            /// </summary>
            MoneyCodeBio = 1,
            MoneyCodeGem = 2,
            MoneyCodeEnergy = 3,
            MoneyCodeMagmatite = 7,
            MoneyCodeCrystal = 8,
            MoneyCodeSteel = 6,
            MoneyCodeDisks = 10,
            MoneyCodeMedal = 11,
            MoneyCodeSkillPoints = 16,
            MoneyCodeStimulators = 18,
            MoneyCodeExpSubmachineGun = 12,
            MoneyCodeExpShotGun = 13,
            MoneyCodeExpMachineGun = 14,
            MoneyCodeExpSniperRifle = 15,
            Bux = 4
        }

        /// <summary>
        /// Excludes energy, skill points, stimulators, weapon experience and Bux; IsCommonMoneyCode
        /// tests membership here.
        /// </summary>
        public enum CommonMoneyCodes
        {
            MoneyCodeBio = 1,
            MoneyCodeGem = 2,
            MoneyCodeMagmatite = 7,
            MoneyCodeCrystal = 8,
            MoneyCodeSteel = 6,
            MoneyCodeDisks = 10,
            MoneyCodeMedal = 11,
        }

        /// <summary>
        /// The four weapon experience currencies, codes 12 to 15.
        /// </summary>
        public enum WeaponExpMoneyCodes
        {
            MoneyCodeExpSubmachineGun = 12,
            MoneyCodeExpShotGun = 13,
            MoneyCodeExpMachineGun = 14,
            MoneyCodeExpSniperRifle = 15,
        }
        
        /// <summary>
        /// Fourteen codes spaced by 10, from 1010 for Trooper to 1140 for BlackGhost, well clear of
        /// the money codes above.
        /// </summary>
        public enum BlueprintMoneyCodes
        {
            Trooper = 1010,
            Stormtrooper = 1020,
            Medic = 1030,
            Assassin = 1040,
            Liquidator = 1050,
            DobermanTurret = 1060,
            RocketTurret = 1070,
            Commander = 1080,
            Supressor = 1090,
            Supersoldier = 1100,
            Engineer = 1110,
            Mammoth = 1120,
            Terminator = 1130,
            BlackGhost = 1140,
        }
        
        /// <summary>
        /// Integer constants mirroring the enum values, usable where a compile-time int is needed,
        /// such as case labels.
        /// </summary>
        public const int MONEY_CODE_BIO = (int) CommonMoneyCodes.MoneyCodeBio;
        public const int MONEY_CODE_GEM = (int) CommonMoneyCodes.MoneyCodeGem;
        public const int MONEY_CODE_ENERGY = (int) MoneyCodes.MoneyCodeEnergy;
        public const int MONEY_CODE_STEEL = (int) CommonMoneyCodes.MoneyCodeSteel;
        public const int MONEY_CODE_MAGMATITE = (int) CommonMoneyCodes.MoneyCodeMagmatite;
        public const int MONEY_CODE_CRYSTAL = (int) CommonMoneyCodes.MoneyCodeCrystal;
        public const int MONEY_CODE_DISKS = (int) CommonMoneyCodes.MoneyCodeDisks;
        public const int MONEY_CODE_MEDAL = (int) CommonMoneyCodes.MoneyCodeMedal;
        public const int MONEY_CODE_SKILL_POINTS = (int) MoneyCodes.MoneyCodeSkillPoints;
        public const int MONEY_CODE_STIMULATOR = (int) MoneyCodes.MoneyCodeStimulators;

		public const int MONEY_CODE_EXP_SUBMACHINE_GUN = (int) WeaponExpMoneyCodes.MoneyCodeExpSubmachineGun;
        public const int MONEY_CODE_EXP_SHOT_GUN = (int) WeaponExpMoneyCodes.MoneyCodeExpShotGun;
        public const int MONEY_CODE_EXP_MACHINE_GUN = (int) WeaponExpMoneyCodes.MoneyCodeExpMachineGun;
        public const int MONEY_CODE_EXP_SNIPER_RIFLE = (int) WeaponExpMoneyCodes.MoneyCodeExpSniperRifle;

        public static bool IsCommonMoneyCode(int code)
        {
            // Enum.IsDefined checks the exact value, so 3 (energy) or 4 (Bux) is not common.
            return Enum.IsDefined(typeof (CommonMoneyCodes), code);
        }

        public static bool IsCommonMoneyCode(string code)
        {
            // The string form is converted with StringToInt and then checked the same way.
            return IsCommonMoneyCode(code.StringToInt());
        }

        public static bool IsWeaponExpMoneyCode(int code)
        {
            return Enum.IsDefined(typeof(WeaponExpMoneyCodes), code);
        }

        public static bool IsWeaponExpMoneyCode(string code)
        {
            return IsWeaponExpMoneyCode(code.StringToInt());
        }

        public static WeaponExpMoneyCodes GetWeaponExpMoneyCode(WeaponKinds weaponKind)
        {
            switch (weaponKind)
            {
                case WeaponKinds.submachine_gun:
                    return WeaponExpMoneyCodes.MoneyCodeExpSubmachineGun;
                case WeaponKinds.shot_gun:
                    return WeaponExpMoneyCodes.MoneyCodeExpShotGun;
                case WeaponKinds.machine_gun:
                    return WeaponExpMoneyCodes.MoneyCodeExpMachineGun;
                case WeaponKinds.sniper_rifle:
                    return WeaponExpMoneyCodes.MoneyCodeExpSniperRifle;
            }

            // Only the four gun kinds have an experience currency; any other kind throws
            // ArgumentException.
            throw new ArgumentException();
        }

        public static int GetTimeCost(TimeSpan waitTime)
        {
            Storage _storage=Storage.GetStorage();

            // Rounds the cost up: 30 minutes at a TimeCost of 4 per hour gives 0.5 * 4 = 2 gems,
            // and 20 minutes gives 1.33, rounded to 2.
            int timecost=Mathf.CeilToInt((float)((waitTime).TotalHours * _storage.EconomicSettings.TimeCost));
            // Clamped to TimeCostMax and then raised to at least 1, so even a zero wait costs one
            // gem.
            return Mathf.CeilToInt(Mathf.Max(Mathf.Min(timecost, _storage.EconomicSettings.TimeCostMax), 1));
        }

        public static UserInfo.MoneyCount GetTimeCostMoney(TimeSpan waitTime)
        {
            int timeCost=GetTimeCost(waitTime);
            // Wraps the cost as a gem MoneyCount, with the code in its string form since money
            // codes are compared as text.
            return new UserInfo.MoneyCount(false,((int)MoneyCodes.MoneyCodeGem).ToString(), timeCost);
        }

        //<LimitName,<PhraseType,PhraseName>>
        public static Dictionary<string, Dictionary<string, string>> WarehouseLimitPhrases = new Dictionary<string, Dictionary<string, string>>()
        {
            {
                "Drone", new Dictionary<string, string>()
                {
                    {"title", "WarehouseLimit_Drone_Title"},
                    {"content", "WarehouseLimit_Drone_Content"},
                    {"yes", "WarehouseLimit_Drone_Yes"},
                    {"no", "WarehouseLimit_Drone_No"},                    
                }
            },
            {
                "TerrorReward", new Dictionary<string, string>()
                {
                    {"title", "WarehouseLimit_TerrorReward_Title"},
                    {"content", "WarehouseLimit_TerrorReward_Content"},
                    {"yes", "WarehouseLimit_TerrorReward_Yes"},
                    {"no", "WarehouseLimit_TerrorReward_No"},
                }
            },
            {
                "CoopShopBuy", new Dictionary<string, string>()
                {
                    {"title", "WarehouseLimit_CoopShopBuy_Title"},
                    {"content", "WarehouseLimit_CoopShopBuy_Content"},
                    {"yes", "WarehouseLimit_CoopShopBuy_Yes"},
                    {"no", "WarehouseLimit_CoopShopBuy_No"},
                }
            }
        };
    }
}
