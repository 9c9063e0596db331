/*
 * Registers a popup screen type that has no behaviour of its own.
 */
using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    [UiScreen(Type = ScreenType.HelicopterStaticInfoPopupScreen)]
    public class HelicopterStaticInfoPopupScreen : MonoBehaviour
    {
    }
}
