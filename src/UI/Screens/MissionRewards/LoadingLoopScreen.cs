/*
 * Loader screen that enables its fake background image only when the screen on top of the UI
 * manager is one of the types listed in _enableFakeBackground.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.MissionRewards
{
	[UiScreen(Type = ScreenType.Loader)]
	public class LoadingLoopScreen : MonoBehaviour, IInitWithContext
	{
		[SerializeField] private Image _fakeBackground;
		[SerializeField] private List<ScreenType> _enableFakeBackground;

		public void InitWithContext(object context)
		{
			bool needFakeBackground = _enableFakeBackground.Contains(UIManager.GetTopScreen());
			_fakeBackground.enabled = needFakeBackground;
		}
	}
}
