/*
 * Asset, creatable from the editor menu, that lists the screen types to preload and the screen
 * data entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI {
    [CreateAssetMenu(menuName = "ScriptableObject/ScreenSettings")]
    public class ScreenSettings : ScriptableObject {
        public List<ScreenType> PreloadedScreens;
        public List<UIManager.ScreenData> Screens;
    }
}
