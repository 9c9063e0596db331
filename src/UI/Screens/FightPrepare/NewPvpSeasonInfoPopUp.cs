/*
 * Pop-up for a PvP season showing the fraction's title and icon, its two recommended weapon types
 * and when the next scheduled fight starts. The context must hold a PvpSizes whose fraction has at
 * least two weapon recommendations. The time is worked out in server time (now plus the timezone
 * offset in seconds) and turned into local time by adding the remaining span to DateTime.Now.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using GamePlay;
using ServerData;
using ServerSide.UserInfoComponents;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightPrepare {
[UiScreen(Type = ScreenType.NewPvpSeasonInfoPopUp)]
public class NewPvpSeasonInfoPopUp : MonoBehaviour, IInitWithContext {

    [Serializable]
    sealed class WeaponInfo {
        #region Fields
        [SerializeField]
        Text _weaponTitle;

        [SerializeField]
        Image _weaponIconImage;

        [SerializeField]
        Image _weaponIconOutlineImage;
        #endregion

        #region Implementation
        public void Initialize(WeaponIcons weaponIcons, WeaponTypes weaponType) {
            _weaponTitle.text = weaponType.Title;

            var icon = weaponIcons.Icons.Find(i => i.Type == weaponType.Type);
            // The entry's Fill goes to the main image and its Icon goes to the outline image.
            _weaponIconImage.sprite = icon.Fill;
            _weaponIconOutlineImage.sprite = icon.Icon;
        }
        #endregion
    }

    #region Fields
    [SerializeField]
    private Text _titleText;

    [SerializeField]
    private Image _fractionIconImage;

    [SerializeField]
    private WeaponInfo _primaryWeaponInfo;

    [SerializeField]
    private WeaponInfo _secondaryWeaponInfo;

    [SerializeField]
    private Text _timeRemainingText;

    [SerializeField]
    private WeaponIcons _weaponIcons;
    #endregion

    #region Implementation

    public void InitWithContext(object context) {
        var pvpSize = context.GetFromContext<PvpSizes>();
        var storage = Storage.GetStorage();

        _titleText.text = pvpSize.Fraction.Title;
        _fractionIconImage.sprite = AtlasManager.Load(pvpSize.Fraction.Icon);

        var primaryWeaponRecomendation = pvpSize.Fraction.WeaponRecomendation[0];
        _primaryWeaponInfo.Initialize(_weaponIcons, storage.WeaponTypes.FindValue(weapon => weapon.Type == primaryWeaponRecomendation.WeaponKind));

        var secondaryWeaponRecomendation = pvpSize.Fraction.WeaponRecomendation[1];
        _secondaryWeaponInfo.Initialize(_weaponIcons, storage.WeaponTypes.FindValue(weapon => weapon.Type == secondaryWeaponRecomendation.WeaponKind));

        // ServerTimezone is added as seconds, which moves the device's now into server time for
        // comparing with the schedule.
        var nowTime = TimeManager.Get().Now.AddSeconds(storage.Settings.ServerTimezone);
        var day = storage.PvpSchedule.GetNextSchedule(nowTime);
        if (day != null) {
            var fight = storage.PvpSchedule.GetNextPvpFight();
            // The fight start is the scheduled day's date plus the fight's time of day.
            var fightStartTime = day.Date + fight.Time;
            var remainingTime = fightStartTime - nowTime;
            var localTime = DateTime.Now + remainingTime;

            var dayOfWeek = string.Empty;
            // Example: 10 days ahead gives a date such as 05.03.2025. Within 7 days but on another
            // day gives the localized weekday phrase. On the same day the prefix stays empty and
            // the text starts with a space.
            if (remainingTime.TotalDays > 7) {
                dayOfWeek = localTime.ToString("dd.MM.yyyy");
            } else {
                if (fightStartTime.DayOfYear != nowTime.DayOfYear) {
                    dayOfWeek = storage.GetPhrase(localTime.DayOfWeek.ToString());
                }
            }

            // "t" is the short time pattern of the current culture.
            _timeRemainingText.text = dayOfWeek + " " + localTime.ToString("t");
        } else {
            // With no upcoming schedule day, the long date of DateTime.MaxValue is shown.
            _timeRemainingText.text = DateTime.MaxValue.ToLongDateString();
        }
    }
    #endregion
}
}
