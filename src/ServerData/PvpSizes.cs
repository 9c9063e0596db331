/*
 * Describes one PvP size entry, parsed once from JSON: rank-dependent terror fights, recommended
 * weapon kinds, bot modifiers by rank band, a psi potential range and a fight duration. PvpFight
 * reads its title, duration, Fraction, PsiPotential and Modifiers through its Type property.
 * GetBotHpMultiplier and GetBotDamageMultiplier interpolate within ModifierInfo ranges. Each list
 * is built by an InitArray helper that wraps every raw entry, while the id fields for Fraction and
 * Terror are stored as integers and resolved through Storage on each read. CompareTo orders sizes
 * by Id.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JetBrains.Annotations;
using ServerData;
using ServerSide;
using UnityEngine.UI;
using Assets.Scripts.Common;

namespace ServerData
{
    public class PvpSizes : ContentEntity, IComparable
    {
        public Storage Storage;

        public readonly int Id;
        public readonly string Title;
        public readonly int Size;
        /// <summary>
        /// Each pair links a float rank range to a PvpFight id.
        /// </summary>
        public List<TerrorPair> TerrorsByRanks;
        public readonly float RatingBaseWin;
        public List<WeaponRecomendationItem> WeaponRecomendation;
        public readonly int MinCnt;
        public readonly int MaxCnt;
        public readonly int LifeCnt;
        public readonly string Image;
        public List<ModifierInfo> Modifiers;
        private readonly int _Fraction;
        public readonly PsiEnemiesLimit PsiPotential;
        /// <summary>
        /// Returned unchanged by PvpFight.GetDuration.
        /// </summary>
        public readonly float FightDuration;

        public PvpSizes(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            Title = v.GetString("title", string.Empty).Replace("\\n", "\n");
            v.Get(out Size, "size");
            TerrorsByRanks = InitArrayTerrorsByRanks(storage, JsonUtils.GetList<object>(data, "terrorsByRanks"));
            v.Get(out RatingBaseWin, "ratingBaseWin");
            WeaponRecomendation = InitArrayWeaponRecomendation(storage, JsonUtils.GetList<object>(data, "weaponRecomendation"));
            v.Get(out MinCnt, "minCnt");
            v.Get(out MaxCnt, "maxCnt");
            v.Get(out LifeCnt, "lifeCnt");
            Image = v.GetString("image", string.Empty).Replace("\\n", "\n");
            Modifiers = InitArrayModifiers(storage, JsonUtils.GetList<object>(data, "modifiers"));
            v.Get(out _Fraction, "fraction");
            PsiPotential = new PsiEnemiesLimit(storage, GetHash(data, "psiPotential"));
            v.Get(out FightDuration, "fightDuration");
        }

        /// <summary>
        /// Resolved through Storage.Fractions on each read; PvpFight.GetFraction returns this.
        /// </summary>
        public Fractions Fraction { get => GetFrom(Storage.Fractions, _Fraction, nameof(Fraction)); }

        private List<TerrorPair> InitArrayTerrorsByRanks(Storage storage, List<object> data)
        {
            var res = new List<TerrorPair>();
            // Entries that are not dictionaries are passed to the TerrorPair constructor as null.
            foreach (var entry in data)
            {
                res.Add(new TerrorPair(storage, entry as Dictionary<string, object>));
            }
            return res;
        }

        private List<WeaponRecomendationItem> InitArrayWeaponRecomendation(Storage storage, List<object> data)
        {
            var res = new List<WeaponRecomendationItem>();
            foreach (var entry in data)
            {
                res.Add(new WeaponRecomendationItem(storage, entry as Dictionary<string, object>));
            }
            return res;
        }

        private List<ModifierInfo> InitArrayModifiers(Storage storage, List<object> data)
        {
            var res = new List<ModifierInfo>();
            foreach (var entry in data)
            {
                res.Add(new ModifierInfo(storage, entry as Dictionary<string, object>));
            }
            return res;
        }

        /// <summary>
        /// A null argument sorts this instance after it, returning 1. Otherwise the result is the
        /// Id comparison: Id 2 against Id 5 gives a negative value, and equal Ids give 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            PvpSizes otherPvpSize = obj as PvpSizes;
            return Id.CompareTo(otherPvpSize.Id);
        }

        public class TerrorPair : ContentEntity
        {
            public Storage Storage;

            public readonly RankValues Rank;
            private readonly int _Terror;

            public TerrorPair(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                Rank = new RankValues(storage, GetHash(data, "rank"));
                v.Get(out _Terror, "terror");
            }

            /// <summary>
            /// Resolves through Storage.PvpFights. That PvpFight in turn points back to a size
            /// through its own Type.
            /// </summary>
            public PvpFight Terror { get => GetFrom(Storage.PvpFights, _Terror, nameof(Terror)); }

            public class RankValues : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;
                public readonly float Max;

                public RankValues(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var v = new JsonUtils.GetValues(null, data);
                    v.Get(out Min, "min");
                    v.Get(out Max, "max");
                }
            }
        }

        public class WeaponRecomendationItem : ContentEntity
        {
            public Storage Storage;

            public readonly WeaponKinds WeaponKind;

            public WeaponRecomendationItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                // Read with the dictionary indexer rather than GetValues, so a missing
                // "weaponKind" key throws KeyNotFoundException and a non-string value throws
                // InvalidCastException.
                WeaponKind = WeaponKindsConstructor.Create((string)data["weaponKind"]);
            }
        }

        /// <summary>
        /// One rank band with its HP and damage bounds. PvpFight uses the first band that contains
        /// the player's rating and interpolates between each Min and Max.
        /// </summary>
        public class ModifierInfo : ContentEntity
        {
            public Storage Storage;

            /// <summary>
            /// Ranks are floats, so PvpFight does the interpolation in floating point even though
            /// the rating is an int.
            /// </summary>
            public readonly RankValues Ranks;
            public readonly HpModifiers Hp;
            public readonly DamageModifiers Damage;

            public ModifierInfo(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                Ranks = new RankValues(storage, GetHash(data, "ranks"));
                Hp = new HpModifiers(storage, GetHash(data, "hp"));
                Damage = new DamageModifiers(storage, GetHash(data, "damage"));
            }

            public class RankValues : ContentEntity
            {
                public Storage Storage;

                public readonly float Min;
                public readonly float Max;

                public RankValues(Storage storage, Dictionary<string, object> data)
                {
                    Storage = storage;

                    var v = new JsonUtils.GetValues(null, data);
                    v.Get(out Min, "min");
                    v.Get(out Max, "max");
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

                    var v = new JsonUtils.GetValues(null, data);
                    v.Get(out Min, "min");
                    v.Get(out Max, "max");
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

                    var v = new JsonUtils.GetValues(null, data);
                    v.Get(out Min, "min");
                    v.Get(out Max, "max");
                }
            }
        }

        /// <summary>
        /// Integer bounds, returned unchanged by PvpFight.GetMinPsiPotentialEnemies and
        /// GetMaxPsiPotentialEnemies.
        /// </summary>
        public class PsiEnemiesLimit : ContentEntity
        {
            public Storage Storage;

            public readonly int Min;
            public readonly int Max;

            public PsiEnemiesLimit(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                v.Get(out Min, "min");
                v.Get(out Max, "max");
            }
        }
    }
}
