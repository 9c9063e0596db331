/*
 * Exit confirmation popup: one action quits the application, and the other sends the
 * UIManager.back command.
 */
using Assets.Scripts.Common;
using UI.Screens;

namespace UI
{
	[UiScreen(Type = ScreenType.ExitPopup)]
	public class ExitScreen : UnityEngine.MonoBehaviour
	{
		public void ExitFromGame()
		{
			UnityEngine.Application.Quit();
		}

		public void Cancel()
		{
			CommandsStreams.Main.OnNext("UIManager.back");
		}
	}
}
