/*
 * Holds one record of PvP tuning values, read once from a JSON dictionary; nothing is computed
 * after construction. Plain numeric fields come straight through JsonUtils.GetValues. Two
 * durations are converted from integer seconds to TimeSpan. Two nested objects, RatingCoefItem and
 * PvpAnimationOffsetItem, are built from their own sub-dictionaries with three float fields each.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.Common;

namespace ServerData
{
    public class PvpSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;
        public readonly int PvpUnlockLevel;
        public readonly int FightFreeCooldown;
        public readonly float EnergyCurrency;
        public readonly int RatingCap;
        public readonly int RatingCapValue;
        public readonly TimeSpan PvpInvitationDuration;
        public readonly TimeSpan MmMaxTime;
        public readonly RatingCoefItem RatingCoef;
        public readonly PvpAnimationOffsetItem PvpAnimationOffset;
        public readonly float StartComboPoints;
        public readonly float MaxComboPoints;
        public readonly float DecreaseSpeedWithoutCombo;
        public readonly float DecreaseSpeedWithCombo;
        public readonly float DelayDecreasingOnReachCombo;
        public readonly float DelayDecreasingAfterHit;
        public readonly int Overtime;
        public readonly int WarningTime;
        public readonly float AdditionalTime;
        public readonly float ReconnectTimeout;

        /// <summary>
        /// Every nested object receives the same Storage as this record.
        /// </summary>
        public PvpSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;

            var v = new JsonUtils.GetValues(null, data);
            v.Get(out Id, "id");
            v.Get(out PvpUnlockLevel, "pvpUnlockLevel");
            v.Get(out FightFreeCooldown, "fightFreeCooldown");
            v.Get(out EnergyCurrency, "energyCurrency");
            v.Get(out RatingCap, "ratingCap");
            v.Get(out RatingCapValue, "ratingCapValue");
            // Read as whole seconds with 0 when missing, so an absent key gives TimeSpan.Zero and
            // a value of 90 gives one minute thirty seconds.
            PvpInvitationDuration = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("pvpInvitationDuration", data, 0));
            MmMaxTime = TimeSpan.FromSeconds(JsonUtils.JsonGetIntAlways("mmMaxTime", data, 0));
            // GetHash pulls the "ratingCoef" sub-dictionary, whose three position keys fill
            // Position1 to Position3.
            RatingCoef = new RatingCoefItem(storage, GetHash(data, "ratingCoef"));
            PvpAnimationOffset = new PvpAnimationOffsetItem(storage, GetHash(data, "pvpAnimationOffset"));
            // The combo and decrease values are read as floats, while Overtime and WarningTime
            // below are read as integers.
            v.Get(out StartComboPoints, "startComboPoints");
            v.Get(out MaxComboPoints, "maxComboPoints");
            v.Get(out DecreaseSpeedWithoutCombo, "decreaseSpeedWithoutCombo");
            v.Get(out DecreaseSpeedWithCombo, "decreaseSpeedWithCombo");
            v.Get(out DelayDecreasingOnReachCombo, "delayDecreasingOnReachCombo");
            v.Get(out DelayDecreasingAfterHit, "delayDecreasingAfterHit");
            v.Get(out Overtime, "overtime");
            v.Get(out WarningTime, "warningTime");
            v.Get(out AdditionalTime, "additionalTime");
            v.Get(out ReconnectTimeout, "reconnectTimeout");
        }

        /// <summary>
        /// Three float coefficients, taken from the keys position1 to position3 in the
        /// sub-dictionary.
        /// </summary>
        public class RatingCoefItem : ContentEntity
        {
            public Storage Storage;

            public readonly float Position1;
            public readonly float Position2;
            public readonly float Position3;

            public RatingCoefItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                v.Get(out Position1, "position1");
                v.Get(out Position2, "position2");
                v.Get(out Position3, "position3");
            }
        }

        /// <summary>
        /// Three float offsets, taken from the keys offset1 to offset3 in the same way as
        /// RatingCoefItem.
        /// </summary>
        public class PvpAnimationOffsetItem : ContentEntity
        {
            public Storage Storage;

            public readonly float Offset1;
            public readonly float Offset2;
            public readonly float Offset3;

            public PvpAnimationOffsetItem(Storage storage, Dictionary<string, object> data)
            {
                Storage = storage;

                var v = new JsonUtils.GetValues(null, data);
                v.Get(out Offset1, "offset1");
                v.Get(out Offset2, "offset2");
                v.Get(out Offset3, "offset3");
            }
        }
    }
}
