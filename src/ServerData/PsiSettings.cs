/*
 * Holds psi-ability tuning read from server JSON: spell item grants, aiming and sphere parameters,
 * prefab paths and a PvP generation cooldown. Numeric and string fields are read through
 * JsonUtils.GetValues with zero or empty defaults. The damage type and two items are kept as raw
 * ids and resolved against Storage through GetFrom each time their properties are read. Spells
 * become a list of SpellsItem entries, each pairing a count with an item id.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using UnityEngine;

namespace ServerData
{
    public class PsiSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public List<SpellsItem> Spells;
        /// <summary>
        /// Raw id for the DamageType property.
        /// </summary>
        private readonly int _DamageType;
        private readonly int _PsiItem;
        public readonly string PsiPotentialEffectPrefab;
        public readonly float AmingConeLenght;
        /// <summary>
        /// Built from a whole number of seconds; for example, 90 in the JSON gives 1 minute 30
        /// seconds.
        /// </summary>
        public readonly TimeSpan PvpPsiGenerationCooldown;
        public readonly float PsiSphereRadius;
        public readonly float PsiSphereCoefficient;
        public readonly string SpherePrefabPath;
        public readonly float AimDistance;
        public readonly float PsiAimingTime;
        public readonly float RaySensitivity;
        public readonly float VerticalVelocity;
        /// <summary>
        /// Raw item id resolved by PsiDeathWhirlpoolItem, from the same Storage.Items table as
        /// PsiItem.
        /// </summary>
        private readonly int _PsiDeathWhirlpoolItem;

        public PsiSettings(Storage storage, Dictionary<string, object> data)
        {
            this.Storage = storage;

            var get = new JsonUtils.GetValues(null, data);
            get.Get(out Id, "id", 0);
            Spells = InitArraySpells(storage, JsonUtils.GetList<object>(data, "spells"));
            get.Get(out _DamageType, "damageType", 0);
            get.Get(out _PsiItem, "psiItem", 0);
            PsiPotentialEffectPrefab = get.GetString("psiPotentialEffectPrefab", string.Empty).Replace("\\n", "\n");
            get.Get(out AmingConeLenght, "amingConeLenght", 0.0f);
            // Read through JsonGetIntAlways rather than GetValues, then converted with
            // TimeSpan.FromSeconds; the fallback 0 gives TimeSpan.Zero.
            PvpPsiGenerationCooldown = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("pvpPsiGenerationCooldown", data, 0));
            get.Get(out PsiSphereRadius, "psiSphereRadius", 0.0f);
            get.Get(out PsiSphereCoefficient, "psiSphereCoefficient", 0.0f);
            SpherePrefabPath = get.GetString("spherePrefabPath", string.Empty).Replace("\\n", "\n");
            get.Get(out AimDistance, "aimDistance", 0.0f);
            get.Get(out PsiAimingTime, "psiAimingTime", 0.0f);
            get.Get(out RaySensitivity, "raySensitivity", 0.0f);
            get.Get(out VerticalVelocity, "verticalVelocity", 0.0f);
            get.Get(out _PsiDeathWhirlpoolItem, "psiDeathWhirlpoolItem", 0);
        }

        public DamageTypes DamageType
        {
            get { return GetFrom(Storage.DamageTypes, _DamageType, "DamageType"); }
        }
        public Item PsiItem
        {
            get { return GetFrom(Storage.Items, _PsiItem, "PsiItem"); }
        }
        public Item PsiDeathWhirlpoolItem
        {
            get { return GetFrom(Storage.Items, _PsiDeathWhirlpoolItem, "PsiDeathWhirlpoolItem"); }
        }

        #region Arrays Init

        /// <summary>
        /// Keeps JSON order, one SpellsItem per entry.
        /// </summary>
        private List<SpellsItem> InitArraySpells(Storage storage, List<object> data)
        {
            var list = new List<SpellsItem>();

            foreach (object anonymousData in data)
                list.Add(new SpellsItem(storage, anonymousData as Dictionary<string, object>));

            return list;
        }

        #endregion
        public class SpellsItem : ContentEntity
        {
            public Storage Storage;

            public readonly int Count;
            private readonly int _ItemId;

            public SpellsItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var get = new JsonUtils.GetValues(null, data);
                get.Get(out Count, "count", 0);
                get.Get(out _ItemId, "itemId", 0);
            }

            /// <summary>
            /// Returns the Item record for the stored id, looked up through GetFrom on every read.
            /// </summary>
            public Item ItemId
            {
                get { return GetFrom(Storage.Items, _ItemId, "ItemId"); }
            }
        }
    }
}
