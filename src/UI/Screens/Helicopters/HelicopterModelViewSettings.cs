/*
 * Gives a helicopter model two ScreenModelViewSettings components, the first for the helicopter
 * screen and the second for the hangar, and creates any that are missing on Awake.
 */
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public class HelicopterModelViewSettings : MonoBehaviour
    {
        [SerializeField, HideInInspector] private ScreenModelViewSettings _screenModelSettings; 
        [SerializeField, HideInInspector] private ScreenModelViewSettings _hangarModelSettings; 
        
        public ScreenModelViewSettings ScreenModelSettings => _screenModelSettings;
        public ScreenModelViewSettings HangarModelSettings => _hangarModelSettings;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            // Fills up to two components only: with none, two are added; with one, one is added;
            // with three or more, nothing is added and only the first two are used.
            for (int i = GetComponents<ScreenModelViewSettings>().Length; i < 2; i++)
            {
                gameObject.AddComponent<ScreenModelViewSettings>();
            }

            ScreenModelViewSettings[] settings = GetComponents<ScreenModelViewSettings>();

            _screenModelSettings = settings[0];
            _hangarModelSettings = settings[1];
        }
    }
}
