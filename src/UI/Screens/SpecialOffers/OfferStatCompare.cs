/*
 * Base widget that shows the user's current value beside an offered value and a maximum, and flags
 * through animator parameters whenever either is lower than the current value.
 */
using System.Globalization;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using UnityEngine;
using UnityEngine.UI;
using ServerSide.UserInfoComponents;

namespace UI.Screens.SpecialOffers
{
    public class OfferStatCompare : MonoBehaviour
    {
        private const string LEVEL_PHRASE = "NextLevelUpgradeValue";

        [SerializeField] private Text _currentValue;
        [SerializeField] private Text _offerValue;
        [SerializeField] private Text _maxValue;
        [SerializeField] private Text _maxLevel;

        [SerializeField] private Animator _animatorOfferValue;
        [SerializeField] private Animator _animatorMaxValue;

        public virtual void Init<T>(T userValue, T offerValue, T maxValue, T maxLevel) where T : System.IComparable, System.IConvertible
        {
            // True when the user's value is greater: user 10 against offer 8 gives CompareTo > 0,
            // so the offer value animates as smaller. Equal values do not count as smaller.
            var offerIsSmaller = userValue.CompareTo(offerValue) > 0;
            var maxIsSmaller = userValue.CompareTo(maxValue) > 0;

            _animatorOfferValue.SetBool("isSmaller", offerIsSmaller);
            _animatorMaxValue.SetBool("isSmaller", maxIsSmaller);

            // Invariant culture keeps a dot as the decimal separator whatever the device locale.
            _currentValue.text = userValue.ToString(CultureInfo.InvariantCulture);
            _offerValue.text = offerValue.ToString(CultureInfo.InvariantCulture);
            _maxValue.text = maxValue.ToString(CultureInfo.InvariantCulture);
            // The localized phrase receives the max level as its argument.
            var phrase = Storage.GetStorage().GetPhrase(LEVEL_PHRASE);
            _maxLevel.text = phrase.F(maxLevel.ToString(CultureInfo.InvariantCulture));
        }
    }
}
