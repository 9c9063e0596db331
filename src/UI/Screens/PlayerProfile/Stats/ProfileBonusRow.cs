/*
 * Bonus-list row whose setters write its title, its value and an optional hint line.
 */
using Common.AnimationUtils;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.PlayerProfile.Stats
{
    public class ProfileBonusRow : MonoBehaviour
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _valueText;
        [SerializeField] private Text _additionalInfoText;
        [SerializeField] private MecanimAnimatorInitializer _animatorInitializer;

        public string Title 
        {
            set { _titleText.text = value; }
        }

        public string Value 
        {
            set { _valueText.text = value; }
        }

        public string AdditionalInfo 
        {
            // Setting a hint upper-cases it and adds a true "isHint" flag to the animator
            // initializer, so only rows given a hint get that flag.
            set
            {
                _animatorInitializer.BoolParameters.Add("isHint", true);
                _additionalInfoText.text = value.ToUpper();
            }
        }
    }
}
