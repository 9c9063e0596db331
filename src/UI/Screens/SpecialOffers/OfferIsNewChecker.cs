/*
 * Records in PlayerPrefs whether an offer button of a given type and context has been marked as
 * seen, with one key per type or per offer id.
 */
using System;
using Assets.Scripts.Common;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    public class OfferIsNewChecker
    {
        private const string PREFS_LAST_SHOW_TIME = "IsNew{0}";
        private readonly string _prefsKey;

        public OfferIsNewChecker(OfferButtonType type, object context)
        {
            // The key is fixed at construction, so an unsupported type throws here rather than on
            // later use.
            _prefsKey = GetPrefsLastShowTimeKey(type, context);
        }

        /// <summary>
        /// True until UpdateShowTime has stored a value for this key; the stored timestamp itself is
        /// not read here.
        /// </summary>
        public bool IsNew => !PlayerPrefs.HasKey(_prefsKey);

        private string GetPrefsLastShowTimeKey(OfferButtonType type, object context)
        {
            switch (type)
            {
                case OfferButtonType.Premium:
                    return PREFS_LAST_SHOW_TIME.F("Prem");
                case OfferButtonType.DailyGemsReward:
                    return PREFS_LAST_SHOW_TIME.F("Gems");
                // Simple offers get a key per storage offer id, so each is tracked separately;
                // Premium and DailyGemsReward share one key each.
                case OfferButtonType.SimpleOffer:
                    var contextInfo = context.GetFromContext<SpecialOfferInfo>();
                    return PREFS_LAST_SHOW_TIME.F(contextInfo.StorageOffer.Id);
            }

            throw new ArgumentOutOfRangeException();
        }

        public void UpdateShowTime()
        {
            // Stores the current Unix timestamp from the device clock as an int.
            PlayerPrefs.SetInt(_prefsKey, DateTime.Now.GetUnixTimeStamp());
        }
    }
}
