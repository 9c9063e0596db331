/*
 * Info screen registered for the shield type; its context initialization does nothing.
 */
using UnityEngine;

namespace UI.Screens
{
    [UiScreen(Type = ScreenType.ShieldInfo)]
    public class ShieldInfoScreen : MonoBehaviour, IInitWithContext
    {
        public void InitWithContext(object context)
        {
        }
    }
}
