/*
 * Parses the server's fight-finished event into one result object. Create reads rating, medal,
 * win, size and kill fields with zero or empty defaults, and converts the weapon statistics map.
 * It builds an EnemyBaseInfo when an "enemyBase" key exists and forwards any "payload" as a
 * game-over command on the main stream. When a "bonusLog" dictionary is present, it is parsed into
 * BonusLog and Experience is taken from its skill entry coded "EXPERIENCE".
 */
namespace ServerSide.Responces
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.Common;

    using Network;

    using UnityEngine;

    public class FightFinishInfo
    {
        public FightFinishInfo()
        {
        }

        public string FightId { get; set; }

        public int Rating { get; set; }

        public int RatingDelta { get; set; }

        public int Medals { get; set; }

        public int MedalKills { get; set; }

        public int MedalBloodyKills { get; set; }

        public int MedalHero { get; set; }

        public int MedalStreak { get; set; }

        public int KillsCount { get; set; }

        public bool Winner { get; set; }

        public int Experience { get; set; }

        public int SizeId { get; set; }

        public bool IsAlly { get; set; }

        public BonusLogInfo BonusLog { get; set; }

        public Dictionary<int, float> WeaponStats { get; private set; }

        public EnemyBaseInfo EnemyBaseInfo { get; set; }

        public static FightFinishInfo Create(Dictionary<string, object> evDict)
        {
            // Medals arrives as a float and is rounded, e.g. 3.6 becomes 4. Winner is true only
            // when "winner" equals 1, so a missing field means a loss. WeaponStats keys are parsed
            // with int.Parse, so a non-numeric key throws, and each value is converted to float.
            var info = new FightFinishInfo
            {
                FightId = JsonUtils.JsonGetString("fightId", evDict, string.Empty),
                Rating = JsonUtils.JsonGetIntAlways("rating", evDict, 0),
                Medals = Mathf.RoundToInt(JsonUtils.JsonGetFloat("medals", evDict, 0)),
                MedalKills = JsonUtils.JsonGetIntAlways("medalKills", evDict, 0),
                MedalBloodyKills = JsonUtils.JsonGetIntAlways("medalBloodyKills", evDict, 0),
                MedalHero = JsonUtils.JsonGetIntAlways("medalHero", evDict, 0),
                MedalStreak = JsonUtils.JsonGetIntAlways("medalStreak", evDict, 0),
                RatingDelta = JsonUtils.JsonGetIntAlways("ratingDelta", evDict, 0),
                Winner = JsonUtils.JsonGetIntAlways("winner", evDict, 0) == 1,
                SizeId = JsonUtils.JsonGetIntAlways("sizeId", evDict, 0),
                KillsCount = JsonUtils.JsonGetIntAlways("killsCount", evDict, 0),
                IsAlly = JsonUtils.JsonGetAlways("isAlly", evDict, false),
                WeaponStats =
                    new Dictionary<int, float>(
                        JsonUtils.JsonGetDict("weaponStat", evDict).ToDictionary(p => int.Parse(p.Key), p => Convert.ToSingle(p.Value)))
            };

            if (evDict.ContainsKey("enemyBase"))
            {
                var enemyBaseInfo = new EnemyBaseInfo();
                enemyBaseInfo.Initialize(0, JsonUtils.JsonGetDict("enemyBase", evDict));
                info.EnemyBaseInfo = enemyBaseInfo;
            }

            if (evDict.ContainsKey("payload"))
            {
                // The game-over data is published as a side effect of parsing, before the bonus
                // log is read, so it is sent even when the method returns early below.
                CommandsStreams.Main.OnNext("Connector.fightGameOver", GameOverData.Create(JsonUtils.JsonGetDict("payload", evDict)));
            }

            // Without a bonus log, BonusLog stays null and Experience stays 0.
            if (!evDict.ContainsKey("bonusLog"))
            {
                return info;
            }

            var bonusLog = JsonUtils.JsonGetDict("bonusLog", evDict);
            if (bonusLog == null)
            {
                return info;
            }

            info.BonusLog = new BonusLogInfo(bonusLog);

            foreach (var bonusItem in info.BonusLog.Items)
            {
                // If several EXPERIENCE skill entries exist, the last one in the list sets
                // Experience.
                if (bonusItem is BonusSkillInfo skillItem && (skillItem.Skill.Code == "EXPERIENCE"))
                {
                    info.Experience = skillItem.Value;
                }
            }

            return info;
        }
    }
}
