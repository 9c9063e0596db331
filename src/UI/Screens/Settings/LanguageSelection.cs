/*
 * Builds the language picker from the storage's language table. The current language is the code
 * saved in PlayerPrefs, or "ru" if none is saved. Awake creates an item pool, fills the separate
 * current-language item and subscribes to the switch-state command. Each command refreshes that
 * item and rebuilds the pooled list, marking the matching language as selected. The pooled list is
 * built only when InitializeLanguageItems runs, either on that command or when called from
 * outside, and the subscription lasts until OnDestroy.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using UI.Screens.Common;
using UnityEngine;

namespace UI.Screens.Settings
{
    /// <summary>
    /// Выбор языка.
    /// </summary>
    public class LanguageSelection : MonoBehaviour
    {
        /// <summary>
        /// This key is shared with LanguageItem, which writes the chosen code under it.
        /// </summary>
        public const string SELECTED_LANGUAGE_PREFS_KEY = "SelectedLanguage";

        private const string DEFAULT_LANGUAGE_CODE = "ru";

        [SerializeField] private LanguageItem _languageItemPrefab;
        [SerializeField] private LanguageItem _currentLanguage;
        [SerializeField] private RectTransform _itemsParent;

        private MonoBehaviourPool<LanguageItem> _languageItemPool;
        private Yarx.CompositeDisposable _subscriptions;

        private void Awake()
        {
            _languageItemPool = new MonoBehaviourPool<LanguageItem>(_languageItemPrefab, _itemsParent, 4);
            InitializeCurrentLanguageItem();

            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("SettingsScreen.SwitchStateLanguageSelection", OnSwitchState)
            };
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnSwitchState()
        {
            // Обновляем элементы и текущий элемент при переключении состояния
            InitializeCurrentLanguageItem();
            InitializeLanguageItems();
        }

        private void InitializeCurrentLanguageItem()
        {
            var storage = ServerData.Storage.GetStorage();
            string currentLanguageName = GetCurrentLanguage();
            
            // If no language matches, the current item keeps whatever it showed before.
            foreach (var lang in storage.Languages.Values)
            {
                if (lang.Language == currentLanguageName)
                {
                    _currentLanguage.Initialize(lang.FlagCode, lang.Language, lang.Title, true);
                    break;// Только один выбранный язык
                }
            }
        }

        private string GetCurrentLanguage()
        {
            string selectedLanguage = PlayerPrefs.GetString(SELECTED_LANGUAGE_PREFS_KEY);
            // A missing or empty saved value falls back to "ru".
            return string.IsNullOrEmpty(selectedLanguage) ? DEFAULT_LANGUAGE_CODE : selectedLanguage;
        }

        /// <summary>
        /// Инициализирует языковые элементы.
        /// </summary>
        public void InitializeLanguageItems()
        {
            // All items go back to the pool first, so each call rebuilds the list and does not add
            // to it.
            _languageItemPool.ReleaseAll();
            var storage = ServerData.Storage.GetStorage();
            string currentLanguageName = GetCurrentLanguage();
            
            int index = 0;
            foreach (var lang in storage.Languages.Values)
            {
                bool isSelected = lang.Language == currentLanguageName;
                var languageItem = _languageItemPool.Take();
                languageItem.Initialize(lang.FlagCode, lang.Language, lang.Title, isSelected);
                var rectTransform = languageItem.transform as RectTransform;
                // Sibling order follows the order in which storage.Languages enumerates its
                // values.
                rectTransform.SetSiblingIndex(index);
                index++;
            }
        }
    }

}
