using UnityEngine;

namespace UI.Screens.SpecialOffers
{
    [UiScreen(Type = ScreenType.AirDefenceStaticInfoPopupScreen)]
    public class AirDefenceStaticInfoPopupScreen : MonoBehaviour
    {
    }
}
