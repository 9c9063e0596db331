/*
 * Resets any PinchScale on this object before the base class applies a model's settings, so each
 * model starts from the reset zoom.
 */
using UnityEngine;

namespace UI.Screens.PsiCapsule
{
    public class PsiCapsuleModelController : ScreenModelController
    {
        protected override void UpdateSettings(GameObject modelView)
        {
            var pinchScale = GetComponent<PinchScale>();
            if (pinchScale != null)
            {
                pinchScale.Reset();
            }

            base.UpdateSettings(modelView);
        }
    }
}
