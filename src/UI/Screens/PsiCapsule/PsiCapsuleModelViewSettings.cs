/*
 * Ensures the object carries at least four ScreenModelViewSettings components and maps them, by
 * component order, to the psi capsule, screen, defeat loading and platz slot settings. The mapping
 * is made once in Awake, and the read-only properties return those references.
 */
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
    public class PsiCapsuleModelViewSettings : MonoBehaviour
    {
        /// <summary>
        /// Serialized but hidden in the inspector, because Init fills these from the components.
        /// </summary>
        [SerializeField, HideInInspector]
        private ScreenModelViewSettings _screenModelSettings;
        [HideInInspector, SerializeField]
        private ScreenModelViewSettings _psiCapsuleModelSettings;
        [SerializeField, HideInInspector]
        private ScreenModelViewSettings _defeatLoadingSettings;
        [HideInInspector, SerializeField]
        private ScreenModelViewSettings _platzSlotModelSettings;
        [SerializeField, HideInInspector]
        private string _prefabPath;

        public ScreenModelViewSettings ScreenModelSettings
        {
            get { return _screenModelSettings; }
        }

        public ScreenModelViewSettings PsiCapsuleModelSettings
        {
            get { return _psiCapsuleModelSettings; }
        }

        public ScreenModelViewSettings DefeatLoadingSettings
        {
            get { return _defeatLoadingSettings; }
        }

        public ScreenModelViewSettings PlatzSlotModelSettings
        {
            get { return _platzSlotModelSettings; }
        }

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            // Adds components only up to four. An object with two gets two more, and one with five
            // keeps all five.
            for (int index = GetComponents<ScreenModelViewSettings>().Length; index < 4; index++)
            {
                gameObject.AddComponent<ScreenModelViewSettings>();
            }

            var screenModelSettings = GetComponents<ScreenModelViewSettings>();
            // Index 0 goes to the psi capsule settings and index 1 to the screen settings, so
            // reordering components in the editor changes what each property returns.
            _psiCapsuleModelSettings = screenModelSettings[0];
            _screenModelSettings = screenModelSettings[1];
            // With four components present after the loop, both checks pass. They yield null only
            // if fewer than three or four exist.
            _defeatLoadingSettings = screenModelSettings.Length > 2 ? screenModelSettings[2] : null;
            _platzSlotModelSettings = screenModelSettings.Length > 3 ? screenModelSettings[3] : null;
        }
    }
}
