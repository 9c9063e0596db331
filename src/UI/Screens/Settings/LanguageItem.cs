/*
 * One language row that shows a flag and a title. Initialize stores the language code and whether
 * the row is selected, and the animator's "isCurrent" bool shows the selection. A click saves the
 * code under LanguageSelection's prefs key and posts the switch-state command, and
 * LanguageSelection handles that command by rebuilding its items.
 */
using Assets.Scripts.Common;
using UI.Screens.FightLoadingPvp;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.Settings
{
    /// <summary>
    /// Представляет собой элемент языка с иконкой и текстом.
    /// </summary>
    public class LanguageItem : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _title;
        private const string IS_CURRENT_ANIMATOR_BOOL = "isCurrent";
        
        /// <summary>
        /// The code that a click saves to PlayerPrefs.
        /// </summary>
        private string _languageCode;
        private bool _isSelected;
        private bool _shouldUpdateSelectedFlagOnEnable;

        /// <summary>
        /// Selection is applied to the animator in OnEnable, and in Initialize when the item is
        /// already enabled.
        /// </summary>
        public void Initialize(string flagCode, string languageCode, string title, bool isSelected = false)
        {
            _isSelected = isSelected;
            _languageCode = languageCode;
            // The flag is looked up by its three-letter code with the Blue group.
            _icon.sprite = FlagUtils.GetFlagByThreeLetterCode(flagCode, Network.Groups.Blue);
            _title.text = title;
            // An inactive item applies the selection later, in OnEnable.
            if (isActiveAndEnabled)
            {
                UpdateSelectedFlag();
            }
        }

        private void OnEnable()
        {
            UpdateSelectedFlag();
        }

        private void UpdateSelectedFlag()
        {
            // The animator is optional and is fetched again on each update.
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetBool(IS_CURRENT_ANIMATOR_BOOL, _isSelected);
            }
        }

        public void OnClick()
        {
            // The code is saved before the command is posted, so the handler that reads
            // PlayerPrefs sees the new language.
            PlayerPrefs.SetString(LanguageSelection.SELECTED_LANGUAGE_PREFS_KEY, _languageCode);
            CommandsStreams.Main.OnNext("SettingsScreen.SwitchStateLanguageSelection");
        }
    }
}
