/*
 * Maps league data to sprites and colours from a ScriptableObject asset. LeagueIcon asks
 * LeagueIcons for its division digit sprite and for the background and tint of the league type.
 * SetPlaceDigits spells a ranking place out as one image per decimal digit.
 */
using System.Collections.Generic;
using ServerData;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.LeagueScreen
{
    public class LeagueIcon : MonoBehaviour
    {
        [SerializeField] private LeagueIcons _icons;
        [SerializeField] private Image _background;
        [SerializeField] private Image _digit;

        public void SetLeague(Leagues league)
        {
            _digit.sprite = _icons.GetDivisionSprite(league.Division);
            var setting   = _icons.GetLeagueSetting(league.Type);
            _background.sprite = setting?.Image;
            // With no setting for the league type, the background sprite is cleared and the digit
            // falls back to white.
            _digit.color       = setting?.Color ?? Color.white;
        }
    }
    
    [CreateAssetMenu]
    public class LeagueIcons : ScriptableObject
    {
        [SerializeField] private List<DigitSetting>   Settings;
        [SerializeField] private List<LeagueSetting>  LeagueSettings;
        [SerializeField] private List<Sprite> LeagueNumbers;

        [System.Serializable]
        public class DigitSetting
        {
            public string Digit;
            public Sprite Image;
        }

        [System.Serializable]
        public class LeagueSetting
        {
            public Leagues.LeagueTypeE LeagueType;
            public Sprite              Image;
            public Color               Color;
        }

        public void SetPlaceDigits(int dataPlace, List<Image> placeDigits)
        {
            // Every slot is hidden first, so slots left over from a longer previous number are not
            // shown.
            placeDigits.ForEach(image => image.gameObject.SetActive(false));

            var place = dataPlace.ToString();

            // Example: place 42 gives "42", so slots 0 and 1 show the sprites for "4" and "2".
            // placeDigits needs at least as many images as there are characters. Every character
            // needs a DigitSetting, because Find returns null and reading Image then throws.
            for (int i = 0; i < place.Length; i++)
            {
                var digit = place[i];
                var img   = placeDigits[i];

                img.gameObject.SetActive(true);
                img.sprite = Settings.Find(setting => setting.Digit == digit.ToString()).Image;
            }
        }

        public LeagueSetting GetLeagueSetting(Leagues.LeagueTypeE type)
        {
            // List.Find returns null when no entry has this type.
            return LeagueSettings.Find(setting => setting.LeagueType == type);
        }

        public Sprite GetDivisionSprite(int division)
        {
            // Divisions are 1-based, so division 1 uses LeagueNumbers[0]; 0, negative values or
            // values above the count give null.
            return division > 0 && division <= LeagueNumbers.Count 
                ? LeagueNumbers[division - 1]
                : null;
        }
    }
}
