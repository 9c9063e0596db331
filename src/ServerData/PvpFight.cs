/*
 * Holds one configured PvP fight, read from a parsed JSON dictionary, and serves it to the match
 * flow through the ILocalGame interface. The constructor copies every field once. The size entry
 * is stored as an integer and resolved through Storage.PvpSizes whenever Type is read. Most
 * interface answers (title, duration, Fraction, psi limits, bot modifiers) come from that size
 * entry rather than from this record. The fight has exactly one battle, so every index-taking
 * method collapses to index 0.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace ServerData
{
    public class PvpFight : ContentEntity, ILocalGame
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        private readonly int _Type;
        public readonly string Picture;
        public readonly Fight Fight;
        public readonly int MinCnt;
        public readonly int MaxCnt;
        public readonly int LifeCnt;
        public readonly string LoadingPicture;
        public readonly string LoadingDescription;
        public readonly bool LongCoopSearch;
        public readonly bool ProductionReady;

        public PvpFight(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            // Escaped \n sequences in the raw text become real line breaks, and a missing title
            // yields an empty string.
            Title = v.GetString("title", string.Empty).Replace("\\n", "\n");
            v.Get(out _Type, "type");
            Picture = v.GetString("picture", string.Empty).Replace("\\n", "\n");
            // The nested fight is built from the "fight" sub-dictionary that GetHash fetches.
            Fight = new Fight(Storage, GetHash(data, "fight"));
            v.Get(out MinCnt, "minCnt");
            v.Get(out MaxCnt, "maxCnt");
            v.Get(out LifeCnt, "lifeCnt");
            LoadingPicture = v.GetString("loadingPicture", string.Empty).Replace("\\n", "\n");
            LoadingDescription = v.GetString("loadingDescription", string.Empty).Replace("\\n", "\n");
            v.Get(out LongCoopSearch, "longCoopSearch");
            v.Get(out ProductionReady, "productionReady");
        }

        /// <summary>
        /// This is resolved on every read, so it reflects the Storage.PvpSizes table at the time of
        /// the call.
        /// </summary>
        public PvpSizes Type { get => GetFrom(Storage.PvpSizes, _Type, nameof(Type)); }

        #region ILocalGame implementation

        public bool IsConsoleFight { get; set; }

        public Network.PlayerInfo CoopBot { get => null; }

        public string FightId { get; set; }

        public LocalGameType GetPveType()
        {
            return LocalGameType.PvpFight;
        }

        public Fight.Battle GetBattle(int fightIndex)
        {
            // Only one battle exists, so the index is not consulted.
            return Fight.Data;
        }

        public Fight GetFight(UserInfo userInfo)
        {
            return Fight;
        }

        public string GetScene(int fightIndex)
        {
            // Every index maps to the single battle, so the scene name comes from GetBattle(0).
            return GetBattle(0).Scene.Name;
        }

        public int GetNextFightIndex(UserInfo userInfo)
        {
            return 0;
        }

        public int GetCurrentFightIndex(UserInfo userInfo)
        {
            return 0;
        }

        public int GetId()
        {
            return Id;
        }

        public int GetFightsCount()
        {
            return 1;
        }

        /// <summary>
        /// Shows the size entry's title, not this fight's own Title field.
        /// </summary>
        public string GetTitle()
        {
            return Type.Title;
        }

        public float GetDuration()
        {
            return Type.FightDuration;
        }

        /// <summary>
        /// Picks the first size modifier whose rank range contains the rating, then interpolates HP
        /// linearly across that range. With no match the multiplier is 1. Example: ranks 100–200,
        /// Hp 1–2 and rating 150 give delta 50, maxDelta 100 and a result of 1.5.
        /// </summary>
        public float GetBotHpMultiplier(int userLevel, int userRating)
        {
            var rankModifier = Type.Modifiers.Find(item => userRating.InRange(item.Ranks.Min, item.Ranks.Max));
            if (rankModifier == null)
                return 1f;

            // Both values are floored at 1 so a zero-width range cannot divide by zero. As a
            // result, a rating equal to Ranks.Min gives t = 1/maxDelta, not 0. Mathf.Lerp clamps t
            // to 0..1.
            var delta = Mathf.Max(1f, userRating - rankModifier.Ranks.Min);
            var maxDelta = Mathf.Max(1f, rankModifier.Ranks.Max - rankModifier.Ranks.Min);

            return Mathf.Lerp(rankModifier.Hp.Min, rankModifier.Hp.Max, delta / maxDelta);
        }

        /// <summary>
        /// Uses the same range lookup and interpolation as GetBotHpMultiplier, applied to the
        /// Damage bounds.
        /// </summary>
        public float GetBotDamageMultiplier(int userLevel, int userRating)
        {
            var rankModifier = Type.Modifiers.Find(item => userRating.InRange(item.Ranks.Min, item.Ranks.Max));
            if (rankModifier == null)
                return 1f;

            var delta = Mathf.Max(1f, userRating - rankModifier.Ranks.Min);
            var maxDelta = Mathf.Max(1f, rankModifier.Ranks.Max - rankModifier.Ranks.Min);

            return Mathf.Lerp(rankModifier.Damage.Min, rankModifier.Damage.Max, delta / maxDelta);
        }

        public Fractions GetFraction()
        {
            return Type.Fraction;
        }

        public void SetCoopBot(Network.PlayerInfo bot)
        {
            // nothing to do here
        }

        /// <summary>
        /// Both limits come from the size entry's PsiPotential, whatever battle is passed.
        /// </summary>
        public int GetMinPsiPotentialEnemies(Fight.Battle battle)
        {
            return Type.PsiPotential.Min;
        }

        public int GetMaxPsiPotentialEnemies(Fight.Battle battle)
        {
            return Type.PsiPotential.Max;
        }

        #endregion
    }
}
