/*
 * On Awake, makes sure the object has at least two ScreenModelViewSettings components, adding any
 * that are missing. It exposes the first as the upgrade settings and the second as the base
 * defence settings, so the order returned by GetComponents decides which is which.
 */
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public class AirDefenceModelViewSettings : MonoBehaviour
    {
        [HideInInspector, SerializeField]
        private ScreenModelViewSettings _upgradeSettings;
        [HideInInspector, SerializeField]
        private ScreenModelViewSettings _baseDefenceSettings;

        public ScreenModelViewSettings UpgradeSettings { get { return _upgradeSettings; } }
        public ScreenModelViewSettings BaseDefenceSettings { get { return _baseDefenceSettings; } }

        // Unity lifecycle
        private void Awake()
        {
            Init();
        }

        // Init
        private void Init()
        {
            var childCount = GetComponents<ScreenModelViewSettings>().Length;
            // Example: no existing components adds two, one existing adds one, and three existing
            // adds none, with the third left unused.
            for (var i = childCount; i < 2; ++i)
            {
                gameObject.AddComponent<ScreenModelViewSettings>();
            }

            var settings = GetComponents<ScreenModelViewSettings>();
            _upgradeSettings = settings[0];
            _baseDefenceSettings = settings[1];
        }
    }
}
