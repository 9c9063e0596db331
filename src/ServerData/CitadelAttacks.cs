/*
 * Describes a citadel attack for local play, read from a JSON-style dictionary: id, title, faction
 * id and a list of fights. Callers set CurrentFightIndex and DifficultyIndex. GetFight,
 * GetDifficulty and the psi-potential limits use these fields to pick the fight and its citadel
 * difficulty entry. Bot HP and damage multipliers are interpolated from that difficulty's
 * level-banded modifiers.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Network;
using ServerSide;
using UnityEngine;

namespace ServerData
{
    public class CitadelAttacks : ContentEntity, ILocalGame
    {
        /// <summary>
        /// Set by callers; GetFight, GetDifficulty and both index getters return or use it without
        /// checking its range.
        /// </summary>
        public int CurrentFightIndex;
        public Storage Storage;
        public readonly int Id;
        public readonly string Title;
        private readonly int _Fraction;

        public List<Fight> Fights;

        public CitadelAttacks(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            Assets.Scripts.Common.JsonUtils.GetValues jsonGetValues = new Assets.Scripts.Common.JsonUtils.GetValues(null, data);


            jsonGetValues.Get(out Id, "id", 0);

            Title = jsonGetValues.GetString("title", string.Empty).Replace("\\n","\n");

            jsonGetValues.Get(out _Fraction, "fraction", 0);


            Fights = InitArrayFights(storage, JsonUtils.GetList<object>(data, "fights"));
        }

        public bool IsConsoleFight { get; set; }
        public string FightId { get; set; }

        public int DifficultyIndex { get; set; }

        public Fight.Battle GetBattle(int fightIndex)
        {
            return Fights[fightIndex].Data;
        }

        /// <summary>
        /// Ignores userInfo and returns the fight at CurrentFightIndex.
        /// </summary>
        public Fight GetFight(UserInfo userInfo)
        {
            return Fights[CurrentFightIndex];
        }

        public int GetNextFightIndex(UserInfo userInfo)
        {
            return CurrentFightIndex;
        }

        public int GetCurrentFightIndex(UserInfo userInfo)
        {
            return CurrentFightIndex;
        }

        /// <summary>
        /// Returns null for an index outside the list instead of throwing.
        /// </summary>
        public string GetScene(int fightIndex)
        {
            if (fightIndex < 0 || fightIndex >= Fights.Count)
            {
                return null;
            }
            return Fights[fightIndex].Data.Scene.Name;
        }

        public LocalGameType GetPveType()
        {
            return LocalGameType.CitadelAttack;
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

        public float GetBotHpMultiplier(int userLevel, int userRating)
        {
            return GetBotMultiplier(userLevel, false);
        }

        public float GetBotDamageMultiplier(int userLevel, int userRating)
        {
            return GetBotMultiplier(userLevel, true);
        }

        /// <summary>
        /// Uses the first modifier whose level band contains the user's level, or 1 if there is
        /// none. Example: band 10–20, HP 1.0–2.0, level 15 gives 5/10 = 0.5 and so 1.5. A band of
        /// zero width is widened to 1 to avoid dividing by zero.
        /// </summary>
        private float GetBotMultiplier(int userLevel, bool damageMode)
        {
            Fight.Battle.Difficulty difficulty = GetDifficulty();
            Fight.Battle.Difficulty.ModifierInfo modifier =
                difficulty.Modifiers.Find(item => Utils.InRange(userLevel, item.Levels.Min, item.Levels.Max));

            if (modifier == null)
                return 1;

            float currentLevel = Mathf.Max(0, userLevel - modifier.Levels.Min);
            float maxLevel = Mathf.Max(1, modifier.Levels.Max - modifier.Levels.Min);

            float minModifier = damageMode ? modifier.Damage.Min : modifier.Hp.Min;
            float maxModifier = damageMode ? modifier.Damage.Max : modifier.Hp.Max;

            return Mathf.Lerp(minModifier, maxModifier, (currentLevel / maxLevel));
        }

        public Fractions GetFraction()
        {
            return Fraction;
        }

        public void SetCoopBot(PlayerInfo bot)
        {
        }

        public PlayerInfo CoopBot => null;

        public int GetMinPsiPotentialEnemies(Fight.Battle battle)
        {
            return GetDifficulty().PsiPotential.Min;
        }

        public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
        {
            return GetDifficulty().PsiPotential.Max;
        }

        public float GetDestructibleHpMultiplier(int userLevel)
        {
            return 1f;
        }

        public float GetDuration()
        {
            return 1f;
        }

        /// <summary>
        /// Both indexes must be valid for the current fight's CitadelDifficulty list, or the
        /// indexer throws.
        /// </summary>
        public Fight.Battle.Difficulty GetDifficulty()
        {
            return Fights[CurrentFightIndex].Data.CitadelDifficulty[DifficultyIndex];
        }

        /// <summary>
        /// Resolved from Storage.Fractions by the stored faction id on each read, not cached.
        /// </summary>
        public Fractions Fraction
        {
            get
            {
                return this.GetFrom<Fractions>(this.Storage.Fractions, _Fraction, "Fraction");
            }
        }

        private List<Fight> InitArrayFights(Storage storage, List<object> data)
        {
            var array = new List<Fight>();
            foreach (var obj in data)
            {
                array.Add(new Fight(storage, obj as Dictionary<string, object>));
            }
            return array;
        }
    }
}
