/*
 * Shows a fight-prepare background for a fraction. Each fraction's prefab is instantiated under
 * this object once, cached, and reused on later calls. Only the requested background is kept
 * active.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class BackgroundLoader : MonoBehaviour
    {
        private readonly Dictionary<ServerData.Fractions, GameObject> _backgrounds = new Dictionary<ServerData.Fractions, GameObject>();
        
        public void Load(ServerData.Fractions fraction)
        {
            // If the fraction has no resource path or its prefab fails to load, the method returns
            // without toggling, so any previously shown background stays visible.
            if (!_backgrounds.ContainsKey(fraction))
            {
                string backgroundResource = fraction.FightprepareBackground;
                if (string.IsNullOrEmpty(backgroundResource))
                {
                    return;
                }
                GameObject backgroundPrefab = Resources.Load<GameObject>(backgroundResource);
                if (backgroundPrefab == null)
                {
                    return;
                }
                _backgrounds[fraction] = Instantiate(backgroundPrefab, transform, false);
            }
            ToggleBackgrounds(fraction);
        }

        private void ToggleBackgrounds(ServerData.Fractions fraction)
        {
            foreach (KeyValuePair<ServerData.Fractions, GameObject> background in _backgrounds)
            {
                // Every cached background except the requested one is deactivated.
                background.Value.SetActive(background.Key == fraction);
            }
        }
    }
}
