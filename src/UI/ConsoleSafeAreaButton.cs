/*
 * Debug console button that switches a saved safe-area preference on and off and shows the current
 * value on its label.
 */
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ConsoleSafeAreaButton : MonoBehaviour
    {
        public const string PREFS_ENABLE_SAFE_AREA = "ConsoleSafeAreaButton.PrefsENABLESafeArea";
        
        /// <summary>
        /// A missing key reads as 0, so the option is off by default.
        /// </summary>
        public static bool Enabled => PlayerPrefs.GetInt(PREFS_ENABLE_SAFE_AREA, 0) == 1;
        
        [SerializeField] private Text _text;
        
        private bool _enabled;

        private void Start()
        {
            _enabled = Enabled;
            
            UpdateLabel();
        }

        public void OnClick()
        {
            _enabled = !_enabled;
            PlayerPrefs.SetInt(PREFS_ENABLE_SAFE_AREA, _enabled ? 1 : 0);
            // Saved immediately so the choice persists even if the app stops before prefs are
            // written another way.
            PlayerPrefs.Save();
            
            UpdateLabel();
        }
        
        private void UpdateLabel()
        {
            _text.text = Utils.F("SafeArea enabled: {0}", _enabled ? "ON" : "OFF");
        }
    }
}
