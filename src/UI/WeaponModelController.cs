/*
 * Displays a weapon model on screen. Its scale and drag rotation are reset before the base
 * settings update, and the default camera settings can be forced after any settings are applied.
 */
using GamePlay;
using UnityEngine;

namespace UI
{
	public class WeaponModelController : ScreenModelController
	{
		[SerializeField]
		private bool _alwaysUseDefaultCameraSettings;

		public void ForceApplySettings(ScreenModelViewSettings settings)
		{
			// A null settings object is ignored.
			if (settings != null)
			{
				this.ApplySettings(settings);
			}
		}

		protected override void UpdateSettings(GameObject modelView)
		{
			base.transform.localScale = Vector3.one;
			this.ResetRotation();
			base.UpdateSettings(modelView);
		}

		protected override void ApplySettings(ScreenModelViewSettings settings)
		{
			base.ApplySettings(settings);
			if (this._alwaysUseDefaultCameraSettings)
			{
				base.ApplyCameraSettings(base._defaultSettings);
			}
		}

		/// <summary>
		/// Uses DragRotationModel when it is present and falls back to DragRotation only when it is
		/// missing.
		/// </summary>
		private void ResetRotation()
		{
			DragRotationModel dragRotationModel = base.GetComponent<DragRotationModel>();
			if (dragRotationModel != null)
			{
				dragRotationModel.ResetRotation();
				return;
			}
			DragRotation dragRotation = base.GetComponent<DragRotation>();
			if (dragRotation != null)
			{
				dragRotation.ResetRotation();
			}
		}
	}
}
