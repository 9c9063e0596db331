/*
 * Screen model controller that ignores the settings passed to it and always applies its default
 * camera settings instead.
 */
using ServerData;
using UnityEngine;

namespace UI.Screens.CompanionsProfile
{
	public class ScreenModelLoaderController : ScreenModelController
	{
		protected override void ApplySettings(ScreenModelViewSettings settings)
		{
			ApplyCameraSettings(_defaultSettings);
		}
	}
}
