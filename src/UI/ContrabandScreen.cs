using UI.Screens;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Contraband store screen; IsShown is true while it is on screen.
    /// </summary>
    [UiScreen(Type = ScreenType.ContrabandStore)]
    public class ContrabandScreen : MonoBehaviour, IInitWithContext
    {
        public static bool IsShown { get; private set; }

        public void InitWithContext(object context)
        {
        }

        private void OnEnable()
        {
            IsShown = true;
        }

        private void OnDisable()
        {
            IsShown = false;
        }
    }
}
