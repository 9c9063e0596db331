/*
 * Describes one campaign mission read from a server data dictionary and answers, for a given
 * player, where they stand in it. References to other records (fraction, globe point, previous
 * mission, win bonus) are kept as integer ids and looked up in the shared Storage through GetFrom
 * each time the property is read. Progress is not stored here: GetCurrentFightIndex reads the
 * player's FightIndex.CurrentValue from userInfo.Missions, and the pass, last-battle, next-fight
 * and availability checks compare it with the Fights count. ModifierInfo scales bot health and
 * damage by player level, and a PlayerPrefs key marks whether the mission was started on this
 * device.
 */
using System;
using System.Collections.Generic;

using Assets.Scripts.Common;
using static Assets.Scripts.Common.JsonUtils;
using ServerSide;
using Network;
using UnityEngine;


namespace ServerData
{
    public class Mission : ContentEntity, ILocalGame
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        private readonly int _Fraction;

        public readonly string LoadingDescription;

        public readonly string LoadingPicture;

        public readonly string Picture;

        public readonly string BossIcon;

        public readonly TypeE Type;

        private readonly int _Point;

        private readonly int _PrevId;

        public readonly int LevelMin;

        private readonly int _BonusWin;

        public List<Fight> Fights;

        public readonly ModifierInfo Modifiers;

        public readonly bool ProductionReady;

        public Mission(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            GetValues jsonData = new GetValues(null, data);
            jsonData.Get(out Id,                    "id", default(int));
            // Server strings carry line breaks as the two characters backslash and n; Replace
            // turns them into real newlines, here and in the four string fields below.
            Title =         Convert.ToString        (jsonData.GetString       ("title",            string.Empty)).Replace("\\n", "\n");
            jsonData.Get(out _Fraction,             "fraction", default(int));
            LoadingDescription =         Convert.ToString        (jsonData.GetString       ("loadingDescription",            string.Empty)).Replace("\\n", "\n");
            LoadingPicture =         Convert.ToString        (jsonData.GetString       ("loadingPicture",            string.Empty)).Replace("\\n", "\n");
            Picture =         Convert.ToString        (jsonData.GetString       ("picture",            string.Empty)).Replace("\\n", "\n");
            BossIcon =         Convert.ToString        (jsonData.GetString       ("bossIcon",            string.Empty)).Replace("\\n", "\n");
            // TypeE.None is the fallback handed to ParseEnum for this key.
            Type =                                                             JsonUtils.ParseEnum<TypeE>              (data, "type", TypeE.None);
            jsonData.Get(out _Point,                "point", default(int));
            jsonData.Get(out _PrevId,               "prevId", default(int));
            jsonData.Get(out LevelMin,              "levelMin", default(int));
            jsonData.Get(out _BonusWin,             "bonusWin", default(int));
            // Fight order is kept from the list, so a position in Fights is the fight index that
            // player progress counts.
            Fights =                                InitArrayFights(storage,      JsonUtils.GetList<object>(data, "fights"));
            Modifiers = new ModifierInfo(storage, GetHash(data, "modifiers"));

            jsonData.Get(out ProductionReady,       "productionReady", default(bool));
        }

        public Fractions Fraction
        {
            get
            {
                return GetFrom(Storage.Fractions, _Fraction, "Fraction");
            }
        }
        public GlobePoints Point
        {
            get
            {
                return GetFrom(Storage.GlobePoints, _Point, "Point");
            }
        }
        /// <summary>
        /// The globe sector that carries this mission; null when no sector names it.
        /// </summary>
        public GlobeSectors Sector
        {
            get
            {
                return Storage.GlobeSectors.FindValue(sector => sector.MissionId == this);
            }
        }
        /// <summary>
        /// The mission that must be passed first; IsAvailableToPlay treats a null result as no
        /// prerequisite.
        /// </summary>
        public Mission PrevId
        {
            get
            {
                return GetFrom(Storage.Missions, _PrevId, "PrevId");
            }
        }
        public Bonuses BonusWin
        {
            get
            {
                return GetFrom(Storage.Bonuses, _BonusWin, "BonusWin");
            }
        }
        /// <summary>
        /// Each element is cast with as, so an element that is not a dictionary reaches the Fight
        /// constructor as null.
        /// </summary>
        private List<Fight> InitArrayFights(Storage storage, List<object> data)
        {
            List<Fight> array = new List<Fight>();
            foreach (object obj in data)
            {
                Dictionary<string, object> dict = obj as Dictionary<string, object>;
                array.Add(new Fight(storage, dict));
            }
            return array;
        }


        public bool IsConsoleFight { get; set; }
        /// <summary>
        /// Missions have no co-op bot: this getter always returns null and SetCoopBot discards its
        /// argument.
        /// </summary>
        public PlayerInfo CoopBot { get { return null; } }
        public string FightId { get; set; }
        /// <summary>
        /// Goes back through Storage.GetStorage() and finds the mission by Id rather than reading
        /// this instance's Fights; fightIndex is not range-checked here, unlike in GetScene.
        /// </summary>
        public Fight.Battle GetBattle(int fightIndex)
        {
            return Storage.GetStorage().Missions[Id].Fights[fightIndex].Data;
        }

        /// <summary>
        /// Indexes Fights with the unclamped current index, so for a passed mission, where the
        /// index equals Fights.Count, the List indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public Fight GetFight(UserInfo userInfo)
        {
            return Fights[GetCurrentFightIndex(userInfo)];
        }

        /// <summary>
        /// Clamps the current index to the last fight so a passed mission still maps to a fight:
        /// with 3 fights and a stored index of 3 the result is 2. With no fights the result is -1.
        /// </summary>
        public int GetNextFightIndex(UserInfo userInfo)
        {
            int index = GetCurrentFightIndex(userInfo);
            if (index >= Fights.Count)
                index = Fights.Count - 1;

            return index;
        }

        /// <summary>
        /// A player with no entry for this mission Id has not started it and is at fight 0.
        /// </summary>
        public int GetCurrentFightIndex(UserInfo userInfo)
        {
            var mission = userInfo.Missions.Find(item => item.Id == Id);
            var index = mission == null ? 0 : mission.FightIndex.CurrentValue;

            return index;
        }

        /// <summary>
        /// Passed once the index reaches the count; a mission with no fights counts as passed for
        /// every player, since 0 &gt;= 0.
        /// </summary>
        public bool IsPassed(UserInfo userInfo)
        {
            int fightsCount = GetFightsCount();

            int curIndex = GetCurrentFightIndex(userInfo);

            return curIndex >= fightsCount;
        }

        public bool IsLastBattle(UserInfo userInfo)
        {
            var fightsCount = GetFightsCount();

            var curIndex = GetCurrentFightIndex(userInfo);

            return curIndex == fightsCount - 1;
        }

        public bool IsFirstBattle(UserInfo userInfo)
        {
            var curIndex = GetCurrentFightIndex(userInfo);

            return curIndex == 0;
        }

        /// <summary>
        /// Checks in order: the player's missions must be unlocked, the previous mission (if any)
        /// passed, this one not yet passed, and its globe point must resolve. Example: a player at
        /// index 3 of a 3-fight previous mission and at index 1 here gets true, provided the Point
        /// lookup is non-null.
        /// </summary>
        public bool IsAvailableToPlay(UserInfo userInfo)
        {
            if (!userInfo.IsMissionsUnlocked())
                return false;

            bool isCompleted = PrevId == null || PrevId.IsPassed(userInfo);

            bool isNotFinished = !IsPassed(userInfo);

            return isNotFinished && isCompleted && Point != null;
        }

        /// <summary>
        /// Returns null instead of throwing for an index outside Fights.
        /// </summary>
        public string GetScene(int fightIndex)
        {
            if (fightIndex < 0 || fightIndex >= Fights.Count)
                return null;

            return Fights[fightIndex].Data.Scene.Name;
        }

        public LocalGameType GetPveType()
        {
            return LocalGameType.Mission;
        }

        public int GetId()
        {
            return Id;
        }

        public int GetFightsCount()
        {
            return Fights.Count;
        }

        public string GetTitle()
        {
            return Title;
        }

        /// <summary>
        /// A patrol over the mission's sector is titled like the mission.
        /// </summary>
        public string GetPatrolTitle()
        {
            return Title;
        }

        /// <summary>
        /// Levels.Min is a float, so realLevel and range are floats and the division is not integer
        /// division; Mathf.Lerp clamps t to 0..1. Example: levels 10..30, hp 1..2, player level 20
        /// gives realLevel 10, range 20, t 0.5, k 1.5. Levels at or below 11 give realLevel 1. A
        /// result of 0, as when hp min and max are both absent, becomes the neutral 1.
        /// </summary>
        public float GetBotHpMultiplier(int userLevel, int userRating)
        {
            if (Modifiers == null)
                return 1.0f;

            var realLevel = Mathf.Max(1, userLevel - Modifiers.Levels.Min);
            var range = Mathf.Max(1, Modifiers.Levels.Max - Modifiers.Levels.Min);
            var k = Mathf.Lerp(Modifiers.Hp.Min, Modifiers.Hp.Max, realLevel / range);

            return Mathf.Approximately(k, 0.0f) ? 1.0f : k;
        }

        /// <summary>
        /// Same level scaling as GetBotHpMultiplier, interpolating between the damage bounds
        /// instead of the hp bounds.
        /// </summary>
        public float GetBotDamageMultiplier(int userLevel, int userRating)
        {
            if (Modifiers == null)
                return 1.0f;

            var realLevel = Mathf.Max(1, userLevel - Modifiers.Levels.Min);
            var range = Mathf.Max(1, Modifiers.Levels.Max - Modifiers.Levels.Min);
            var k = Mathf.Lerp(Modifiers.Damage.Min, Modifiers.Damage.Max, realLevel / range);

            return Mathf.Approximately(k, 0.0f) ? 1.0f : k;
        }

        public Fractions GetFraction()
        {
            return Fraction;
        }

        public void SetCoopBot(PlayerInfo bot)
        {
        }
        public int GetMinPsiPotentialEnemies(Fight.Battle battle)
        {
            return battle.PsiPotential.Min;
        }
        public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
        {
            return battle.PsiPotential.Max;
        }
        /// <summary>
        /// One flag per mission Id, e.g. mission_started_7; PlayerPrefs is local to the device, so
        /// the flag is shared by every account playing on it.
        /// </summary>
        private string PrefsStartedKey { get { return "mission_started_" + Id; } }
        /// <summary>
        /// True until MarkAsStarted has written the key.
        /// </summary>
        public bool IsFirstRun()
        {
            return !PlayerPrefs.HasKey(PrefsStartedKey);
        }

        /// <summary>
        /// Save writes PlayerPrefs to disk at once instead of waiting for the application to quit.
        /// </summary>
        public void MarkAsStarted()
        {
            PlayerPrefs.SetInt(PrefsStartedKey, 1);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Missions report a fixed duration of 1.
        /// </summary>
        public float GetDuration()
        {
            return 1.0f;
        }

        public enum TypeE
        {
            standard,
            mine,
            None = Int32.MaxValue
        };

        /// <summary>
        /// Scaling bounds for bots: Levels gives the player-level range, and Hp and Damage give the
        /// multipliers at its two ends, each read from its own nested object under "modifiers".
        /// </summary>
        public class ModifierInfo : ContentEntity
        {
            public Storage Storage;

            public readonly LevelValues Levels;

            public readonly HpModifiers Hp;

            public readonly DamageModifiers Damage;

            public ModifierInfo(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                GetValues jsonData = new GetValues(null,  data);
                Levels = new LevelValues(storage,  GetHash(data, "levels"));
                Hp = new HpModifiers(storage,  GetHash(data, "hp"));
                Damage = new DamageModifiers(storage,  GetHash(data, "damage"));
            }

            public class LevelValues : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;

                public readonly float Max;

                public LevelValues(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    GetValues jsonData = new GetValues(null,  data);
                    jsonData.Get(out Min,      "min", default(float));
                    jsonData.Get(out Max,      "max", default(float));
                }
            }

            public class HpModifiers : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;

                public readonly float Max;

                public HpModifiers(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    GetValues jsonData = new GetValues(null,  data);
                    jsonData.Get(out Min,      "min", default(float));
                    jsonData.Get(out Max,      "max", default(float));
                }
            }

            public class DamageModifiers : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;

                public readonly float Max;

                public DamageModifiers(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;
                    GetValues jsonData = new GetValues(null,  data);
                    jsonData.Get(out Min,      "min", default(float));
                    jsonData.Get(out Max,      "max", default(float));
                }
            }
        }
    }
}
