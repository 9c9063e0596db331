/*
 * Opens the information popup that explains daily PvP effectiveness. The body phrase is filled
 * with the local time of day at which the daily period starts.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;

namespace UI.Screens
{
    public class InformationPvpDailyButton : MonoBehaviour
    {
        public void OnClick()
        {
            var storage = Storage.GetStorage();
            var settings = storage.Settings;
            // Today's midnight plus the settings' DayStartOffset. For example, a 3-hour offset
            // formats as "3:00 AM" or "03:00", depending on the current culture.
            var offset = DateTime.Now.Date.Add(settings.DayStartOffset);
            var formattedOffset = offset.ToShortTimeString();

            var content = new InformationPopup.Content
            {
                Header = storage.GetPhrase("FightPrepare_EffectivityTitle"),
                Body = storage.GetPhrase("FightPrepare_EffectivityBodyText").F(formattedOffset)
            };            
            
            UIManager.OpenScreen(ScreenType.InformationPopup, Utils.WrapToContext(content));
        }
    }
}
