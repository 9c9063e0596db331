/*
 * For the defeat loading view, applies a model's defeat-specific settings, and does nothing when
 * the model lacks PsiCapsuleModelViewSettings or those settings.
 */
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
    public class DefeatScreenModelController : ScreenModelController
    {
        protected override void UpdateSettings(GameObject modelView)
        {
            var settings = modelView.GetComponent<PsiCapsuleModelViewSettings>();
            if (settings == null)
            {
                return;
            }
            var modelViewSettings = settings.DefeatLoadingSettings;
            if (modelViewSettings != null)
            {
                ApplySettings(modelViewSettings);
            }
        }
    }
}
