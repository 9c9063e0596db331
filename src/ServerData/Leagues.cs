/*
 * Describes one league tier read from parsed JSON: a type, division and league numbers, rating
 * bounds, a lose coefficient and reward bonuses. PrepareRelatedContent must run once over the
 * Storage after all leagues and the terror settings are loaded. It fills the visible rating range
 * and the PvP multiplier, which are not in the data and are skipped by Json serialization. The
 * bonus helpers look only at the first bonus entry.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;
using System.Linq;

namespace ServerData
{
    public class Leagues : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly string Title;

        public readonly LeagueTypeE Type;
        public readonly int Division;
        public readonly int League;

        public readonly int Rating;
        public readonly int RatingMin;
        public readonly int RatingMax;

        public readonly float LoseCoef;
        public List<Bonus> Bonus;

        public enum LeagueTypeE
        {
            None = 0,
            bronze = 1,
            silver = 2,
            gold = 3,
            platinum = 4,
            diamond = 5,
        }

        public Leagues(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var g = new JsonUtils.GetValues(null, data);
            g.Get(out Id, "id", default(int));
            Title = g.GetString("title", string.Empty).Replace("\\n", "\n");
            // None is passed as the fallback, and None is 0 in this enum.
            Type = JsonUtils.ParseEnum<LeagueTypeE>(data, "type", LeagueTypeE.None);
            g.Get(out Division, "division", default(int));
            g.Get(out League, "league", default(int));
            g.Get(out Rating, "rating", default(int));
            g.Get(out RatingMin, "ratingMin", default(int));
            g.Get(out RatingMax, "ratingMax", default(int));
            g.Get(out LoseCoef, "loseCoef", default(float));
            Bonus = InitArrayBonus(storage, JsonUtils.GetList<object>(data, "bonus"));
        }

        private List<Bonus> InitArrayBonus(Storage storage, List<object> data)
        {
            var result = new List<Bonus>();
            foreach (var j in data)
            {
                result.Add(new Bonus(storage, j as Dictionary<string, object>));
            }
            return result;
        }

        /// <summary>
        /// Диапазон видимого рейтинга (без гарда), вычисляемый в PrepareRelatetdContent
        /// </summary>
        [JsonIgnore]
        public int VisibleRatingMin { get; set; }

        /// <summary>
        /// Диапазон видимого рейтинга (без гарда), вычисляемый в PrepareRelatetdContent
        /// </summary>
        [JsonIgnore]
        public int VisibleRatingMax { get; set; }

        /// <summary>
        /// Множитель получаемого рейтинга
        /// </summary>
        [JsonIgnore]
        public float PvpMultiplier { get; set; }

        /// <summary>
        /// Returns the first bonus as money only when the list is non-empty and that bonus is
        /// money. Otherwise it returns null, even if a later bonus is money.
        /// </summary>
        public Money GetBonusMoney()
        {
            if (Bonus.Count != 0 && Bonus[0].DataIsMoney())
                return Bonus[0].DataAsMoney();
            return null;
        }

        /// <summary>
        /// Works the same way as GetBonusMoney, but for an item bonus.
        /// </summary>
        public Bonus.BonusItem GetBonusItem()
        {
            if (Bonus.Count != 0 && Bonus[0].DataIsItem())
                return Bonus[0].DataAsItem();
            return null;
        }

        /// <summary>
        /// Leagues are sorted by League in ascending order, so each visible range starts at the
        /// previous league's RatingMax. For example, two leagues with RatingMax 1000 and 2500 get
        /// visible ranges 0 to 999 and 1000 to 2499. The method reads storage.Leagues and
        /// storage.TerrorsSettings, so both must be loaded first.
        /// </summary>
        public static void PrepareRelatedContent(Storage storage)
        {
            var leagues = storage.Leagues.Values.OrderBy(league => league.League).ToList();
            for (var i = 0; i < leagues.Count; ++i)
            {
                var league = leagues[i];
                if (i - 1 < 0)
                    league.VisibleRatingMin = 0;
                else
                {
                    var prevLeague = leagues[i - 1];
                    league.VisibleRatingMin = prevLeague.RatingMax;
                }

                league.VisibleRatingMax = league.RatingMax - 1;

                // Every multiplier entry whose rating key lies in the visible range is assigned in
                // turn, so the last match in enumeration order wins. With no match, PvpMultiplier
                // keeps its previous value.
                foreach (var item in storage.TerrorsSettings.PvpRatingMultiplier)
                {
                    var rating = item.Key;
                    if (rating.InRange(league.VisibleRatingMin, league.VisibleRatingMax))
                        league.PvpMultiplier = item.Value;
                }
            }
        }
    }
}
