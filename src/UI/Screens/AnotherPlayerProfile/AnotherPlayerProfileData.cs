/*
 * Parses a server dictionary describing another player into display values. Numbers and strings
 * are read by key through BaseComponentInfo. The avatar, league and best items are resolved
 * against the local Storage. Weapon usage statistics are collected per weapon kind and then turned
 * into shares of the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerData;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.AnotherPlayerProfile
{
    public class AnotherPlayerProfileData
    {
        public AnotherPlayerProfileData(Dictionary<string, object> userData)
        {
            Parse(userData);
        }

        public string Username { get; private set; }
        public Sprite Avatar { get; private set; }
        public string FlagID { get; private set; }
        public Leagues League { get; private set; }
        public int Level { get; private set; }
        public int Rating { get; private set; }

        public int DPS { get; private set; }
        public int HP { get; private set; }
        public int PSI { get; private set; }

        public double PvPWinRate { get; private set; }
        public double CoOpWinRate { get; private set; }
        public double PvEWinRate { get; private set; }

        public Item BestArmor { get; private set; }
        public Item BestWeapon { get; private set; }
        public Item BestCompanion { get; private set; }

        public Dictionary<WeaponKinds, double> WeaponStats { get; private set; }

        private void Parse(Dictionary<string, object> userData)
        {
            var storage = Storage.GetStorage();

            Username = BaseComponentInfo.ParseString(userData, "name");

            var avatar = BaseComponentInfo.ParseInt(userData, "avatar");
            // The avatar id is used directly as a key into the storage avatars, and the sprite is
            // loaded on the spot.
            var avatarData = storage.Avatars[avatar];
            Avatar = avatarData.LoadSprite();

            var league = BaseComponentInfo.ParseInt(userData, "league", 1);
            League = storage.FindLeague(league);

            Level = BaseComponentInfo.ParseInt(userData, "level");
            Rating = BaseComponentInfo.ParseInt(userData, "rating");
            FlagID = BaseComponentInfo.ParseString(userData, "country");

            // Best weapon DPS arrives as a double and is rounded to the nearest int, so 123.4
            // becomes 123.
            DPS = Mathf.RoundToInt((float) BaseComponentInfo.ParseDouble(userData, "bestWeaponDps"));
            HP = BaseComponentInfo.ParseInt(userData, "hp");
            PSI = BaseComponentInfo.ParseInt(userData, "psi_power");

            PvPWinRate = BaseComponentInfo.ParseDouble(userData, "pvpWinRate");
            CoOpWinRate = BaseComponentInfo.ParseDouble(userData, "coopRate");
            PvEWinRate = BaseComponentInfo.ParseDouble(userData, "missionsRate");

            var best = BaseComponentInfo.ParseDictionary(userData, "best");

            var bestArmor = BaseComponentInfo.ParseInt(best, "armor");
            // Armor and weapon are looked up without a presence check, unlike the companion below.
            BestArmor = storage.Items[bestArmor];
            var bestWeapon = BaseComponentInfo.ParseInt(best, "weapon");
            BestWeapon = storage.Items[bestWeapon];

            // The companion entry is optional; without it, BestCompanion stays null.
            if (best.ContainsKey("companion"))
            {
                var bestCompanion = BaseComponentInfo.ParseInt(best, "companion");
                BestCompanion = storage.Items[bestCompanion];
            }

            var weaponStats = BaseComponentInfo.ParseDictionary(userData, "weaponStat");
            // All four kinds start at zero, so each one is present even when the server omits it.
            WeaponStats = new Dictionary<WeaponKinds, double>
            {
                {WeaponKinds.machine_gun, 0},
                {WeaponKinds.shot_gun, 0},
                {WeaponKinds.sniper_rifle, 0},
                {WeaponKinds.submachine_gun, 0}
            };

            foreach (var weaponKind in weaponStats.Keys)
            {
                // Each key must be a WeaponKinds member name, since Enum.Parse throws on any
                // other. Kinds outside the four seeded ones are added by the indexer.
                var kind = (WeaponKinds) Enum.Parse(typeof (WeaponKinds), weaponKind);
                var stat = BaseComponentInfo.ParseDouble(weaponStats, weaponKind);

                WeaponStats[kind] = stat;
            }

            // Values become fractions of the total: machine_gun 30 and sniper_rifle 10 give 0.75
            // and 0.25. If the total is zero, every entry stays 0 and no division happens.
            var totalStats = WeaponStats.Values.Sum();
            if (totalStats > 0)
            {
                // Iterating over a copied key list lets the loop overwrite values without
                // enumerating the dictionary it is changing.
                var keys = WeaponStats.Keys.ToList();
                foreach (var key in keys)
                {
                    WeaponStats[key] = WeaponStats[key] / totalStats;
                }
            }
        }
    }
}
