/*
 * Describes one statistic to display: which value it shows, the group it belongs to, how the value
 * is formatted and its place in the list. All of it is parsed from JSON, and each enum is given
 * None as its fallback.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;

namespace ServerData
{
    public class Statistics : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        /// <summary>
        /// Value names the figure shown, Group places it in a section and DisplayMode picks its
        /// formatting. The three are read separately, so any combination can come from the data.
        /// </summary>
        public readonly ValueE Value;
        public readonly GroupE Group;
        public readonly DisplayModeE DisplayMode;
        public readonly int Order; // Порядок вывода статистики 

        public Statistics(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            Title = get.GetString("title", string.Empty).Replace("\\n", "\n");
            Value = JsonUtils.ParseEnum(data, "value", ValueE.None);
            Group = JsonUtils.ParseEnum(data, "group", GroupE.None);
            DisplayMode = JsonUtils.ParseEnum(data, "displayMode", DisplayModeE.None);
            get.Get(out Order, "order", 0);
        }

        /// <summary>
        /// Values 0 through 20 are contiguous. None at int.MaxValue lies outside that range, so new
        /// values can be added after 20 without colliding with it.
        /// </summary>
        public enum ValueE
        {
            winsInPvp = 0,
            winsPercent = 1,
            maxStreakWin = 2,
            pvpKils = 3,
            killsToDeaths = 4,
            completeTerrorsCount = 5,
            maxFightDamage = 6,
            totalKills = 7,
            sniperKills = 8,
            assautRifleKills = 9,
            mashineGunKills = 10,
            shotgunKills = 11,
            explosionKills = 12,
            psiKills = 13,
            companionsKills = 14,
            headshotKills = 15,
            bodyPartsCount = 16,
            favoriteWeaponType = 17,
            maxHeadshotsCount = 18,
            maxExplosionKills = 19,
            fastKillsCount = 20,

            None = int.MaxValue
        }

        public enum GroupE
        {
            pvp = 0,
            fight = 1,
            medal = 2,

            None = int.MaxValue
        }

        public enum DisplayModeE
        {
            /// <summary>
            /// The @ prefix lets the C# keyword float be used as a member name; the member's name
            /// is just float.
            /// </summary>
            @float = 0,
            percent = 1,
            integer = 2,
            stringValue = 3,

            None = int.MaxValue
        }
    }
}
