/*
 * Describes one mine fight campaign read from parsed JSON and serves it to the local game flow
 * through ILocalGame. References to the fraction, globe point, previous mission, bonuses and
 * leader unit are stored as ids and resolved in Storage each time their property is read. The
 * active fight comes from CurrentFightIndex, a public field that the caller must set before
 * GetFight or the index getters are used. Bot scaling and psi potential come from the terror type
 * chosen in Storage.MineFightsSettings, so that setting and its type must be loaded.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using UnityEngine;

namespace ServerData
{
    public class MineFights : ContentEntity, ILocalGame
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        private readonly int _Fraction;

        public readonly string LoadingPicture;

        public readonly string MainPlanImage;

        public readonly Coords MainPlanCoords;

        public readonly float MainPlanScale;

        public readonly float MainPlanImageHue;

        public readonly float MainPlanImageSaturation;

        public readonly string Picture;

        public readonly string BossIcon;

        public readonly TypeE Type;

        private readonly int _Point;

        private readonly int _PrevId;

        private readonly int _BonusWin;

        public List<Fight> Fights;

        public readonly bool ProductionReady;

        private readonly int _LeaderUnit;

        private readonly int _Bonus;



        public MineFights(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var g = new JsonUtils.GetValues(null, data);
            g.Get(out Id, "id", default(int));
            Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
            g.Get(out _Fraction, "fraction", default(int));
            LoadingPicture = g.GetString("loadingPicture", string.Empty).Replace("\\n", "\n");
            MainPlanImage = g.GetString("mainPlanImage", string.Empty).Replace("\\n", "\n");
            // The main plan coordinates are a nested Coords object built from the "mainPlanCoords"
            // hash.
            MainPlanCoords = new Coords(storage, GetHash(data, "mainPlanCoords"));
            g.Get(out MainPlanScale, "mainPlanScale", default(float));
            g.Get(out MainPlanImageHue, "mainPlanImageHue", default(float));
            g.Get(out MainPlanImageSaturation, "mainPlanImageSaturation", default(float));
            Picture = g.GetString("picture", string.Empty).Replace("\\n", "\n");
            BossIcon = g.GetString("bossIcon", string.Empty).Replace("\\n", "\n");
            // None is the fallback here. In this enum None equals int.MaxValue, so it stays
            // distinct from standard, which is 0 and is also the enum's default value.
            Type = JsonUtils.ParseEnum<TypeE>(data, "type", TypeE.None);
            g.Get(out _Point, "point", default(int));
            g.Get(out _PrevId, "prevId", default(int));
            g.Get(out _BonusWin, "bonusWin", default(int));
            // The order of this list is the index used by GetBattle, GetScene and
            // CurrentFightIndex.
            Fights = InitArrayFights(storage, JsonUtils.GetList<object>(data, "fights"));
            g.Get(out ProductionReady, "productionReady", default(bool));
            g.Get(out _LeaderUnit, "leaderUnit", default(int));
            g.Get(out _Bonus, "bonus", default(int));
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
        /// Resolved from Storage.Missions, not from the mine fight entries.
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

        public Units LeaderUnit
        {
            get
            {
                return GetFrom(Storage.Units, _LeaderUnit, "LeaderUnit");
            }
        }

        public Bonuses Bonus
        {
            get
            {
                return GetFrom(Storage.Bonuses, _Bonus, "Bonus");
            }
        }

        private List<Fight> InitArrayFights(Storage storage, List<object> data)
        {
            var result = new List<Fight>();
            foreach (var j in data)
            {
                result.Add(new Fight(storage, j as Dictionary<string, object>));
            }
            return result;
        }

        public bool IsConsoleFight
        {
            get;
            set;
        }

        public Network.PlayerInfo CoopBot
        {
            get { return null; }
        }

        public string FightId
        {
            get;
            set;
        }

        /// <summary>
        /// Indexes Fights directly, so fightIndex must be from 0 to Fights.Count - 1 or the List
        /// indexer throws.
        /// </summary>
        public Fight.Battle GetBattle(int fightIndex)
        {
            return Fights[fightIndex].Data;
        }

        /// <summary>
        /// Returns the fight at CurrentFightIndex. Like the two index getters below, its result
        /// depends only on that field.
        /// </summary>
        public Fight GetFight(ServerSide.UserInfo userInfo)
        {
            return Fights[CurrentFightIndex];
        }

        public int GetNextFightIndex(ServerSide.UserInfo userInfo)
        {
            return CurrentFightIndex;
        }

        public int GetCurrentFightIndex(ServerSide.UserInfo userInfo)
        {
            return CurrentFightIndex;
        }

        /// <summary>
        /// An index out of range gives null instead of throwing.
        /// </summary>
        public string GetScene(int fightIndex)
        {
            if (fightIndex < 0 || fightIndex >= Fights.Count)
                return null;

            return Fights[fightIndex].Data.Scene.Name;
        }

        public LocalGameType GetPveType()
        {
            return LocalGameType.Mine;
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
        /// Takes the first modifier whose level range contains userLevel, or returns 1 if none
        /// does. The level offset and the range are both floored at 1, and Mathf.Lerp clamps the
        /// ratio to 0..1. For example, levels 10 to 20 with Hp 1 to 2 and userLevel 15 give 5 / 10
        /// = 0.5 and a result of 1.5. userLevel 10 gives an offset of 1 and a result of 1.1, so the
        /// result starts one step above Hp.Min.
        /// </summary>
        public float GetBotHpMultiplier(int userLevel, int userRating)
        {
            var modifier = Storage.MineFightsSettings.Type.Modifiers.Find(item => userLevel.InRange(item.Levels.Min, item.Levels.Max));
            if (modifier == null)
                return 1;

            var currentLevel = Mathf.Max(1f, userLevel - modifier.Levels.Min);
            var range = Mathf.Max(1f, modifier.Levels.Max - modifier.Levels.Min);
            return Mathf.Lerp(modifier.Hp.Min, modifier.Hp.Max, currentLevel / range);
        }

        /// <summary>
        /// Uses the same lookup and interpolation as GetBotHpMultiplier, but with the modifier's
        /// Damage bounds.
        /// </summary>
        public float GetBotDamageMultiplier(int userLevel, int userRating)
        {
            var modifier = Storage.MineFightsSettings.Type.Modifiers.Find(item => userLevel.InRange(item.Levels.Min, item.Levels.Max));
            if (modifier == null)
                return 1;

            var currentLevel = Mathf.Max(1f, userLevel - modifier.Levels.Min);
            var range = Mathf.Max(1f, modifier.Levels.Max - modifier.Levels.Min);
            return Mathf.Lerp(modifier.Damage.Min, modifier.Damage.Max, currentLevel / range);
        }

        /// <summary>
        /// The fraction comes from the leader unit, not from the Fraction property read from
        /// "fraction".
        /// </summary>
        public Fractions GetFraction()
        {
            return LeaderUnit.Fraction;
        }

        public void SetCoopBot(Network.PlayerInfo bot)
        {
        }

        /// <summary>
        /// Both bounds come from the settings' terror type.
        /// </summary>
        public int GetMinPsiPotentialEnemies(Fight.Battle battle)
        {
            return Storage.MineFightsSettings.Type.PsiPotential.Min;
        }

        public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
        {
            return Storage.MineFightsSettings.Type.PsiPotential.Max;
        }

        /// <summary>
        /// Set from outside. GetFight and the index getters read it, so it must be a valid index
        /// into Fights.
        /// </summary>
        public int CurrentFightIndex;

        public int MineId;

        public float GetDuration()
        {
            return 1f;
        }

        /// <summary>
        /// Holds a plain x and y, each read with 0 passed as the default.
        /// </summary>
        public class Coords : ContentEntity
        {
            public Storage Storage;

            public readonly float X;

            public readonly float Y;


            public Coords(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;
                var g = new JsonUtils.GetValues(null, data);
                g.Get(out X, "x", default(float));
                g.Get(out Y, "y", default(float));
            }
        }

        public enum TypeE
        {
            standard = 0,
            mine = 1,
            None = int.MaxValue
        }
    }
}
