/*
 * Screen component registered for the FuturisInfo screen type; it ignores the context it receives.
 */
using Assets.Scripts.Common;
using UI.Screens;
using UnityEngine;

namespace UI.Futuris
{
    [UiScreen(Type = ScreenType.FuturisInfo)]
    public class FuturisInfoView : MonoBehaviour, IInitWithContext
    {
        public void InitWithContext(object context)
        {
        }
    }
}
