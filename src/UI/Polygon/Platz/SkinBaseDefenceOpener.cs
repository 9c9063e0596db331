/*
 * Switches the UI flow to the skin base defence screen when its public method is called.
 */
using UnityEngine;

namespace UI.Polygon.Platz
{
    public class SkinBaseDefenceOpener : MonoBehaviour
    {
        #region Public

        public void OpenSkinBaseDefenceScreen()
        {
            UIManager.FlowScreen(ScreenType.SkinBaseDefence);
        }

        #endregion
    }
}
