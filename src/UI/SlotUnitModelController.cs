/*
 * Applies the default camera settings on enable, and applies the slot model settings of any model
 * view that carries capsule view settings.
 */
using UI.Screens.PsiCapsule;

namespace UI {
    public class SlotUnitModelController : ScreenModelController {
        private void OnEnable() {
            ApplyCameraSettings(_defaultSettings);
        }

        protected override void UpdateSettings(UnityEngine.GameObject modelView) {
            var settings = modelView.GetComponent<PsiCapsuleModelViewSettings>();
            // A view without the settings component, or with no slot settings assigned, leaves the
            // current settings unchanged.
            if (settings == null)
            {
                return;
            }
			var unitSettings = settings.PlatzSlotModelSettings;
            if (unitSettings != null)
            {
                this.ApplySettings(unitSettings);
            }
        }
    }
}
