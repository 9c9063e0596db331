/*
 * Records the star count picked on the Rate Us screen and marks the game rated when Rate is
 * pressed. Ratings of four stars and up go to the store address, while lower ones open the support
 * screen.
 */
using Assets.Scripts.ServerSide.Commands;
using JetBrains.Annotations;
using UnityEngine;

namespace UI.Screens.RateUs
{
	[UiScreen(Type = ScreenType.RateUsScreen)]
	public class RateUsScreen : MonoBehaviour
	{
		private const int MIN_STARS_FOR_STORE = 4;
		[SerializeField] private Animator _animator;
		private string ANIMATOR_RATE_US_INT = "RateGame";
		private int _countStars;
		
		[UsedImplicitly]
		public void RateUs(int countStars)
		{
			_countStars = countStars;
			_animator.SetInteger(ANIMATOR_RATE_US_INT, countStars);
		}

		[UsedImplicitly]
		public void OnRatePress()
		{
			SetValueCommand.Exec(RateUsController.WAS_RATED_KEY, "true");
			UIManager.CloseScreen(ScreenType.RateUsScreen);
			// A press with no star picked leaves the count at 0 and goes to support.
			if (_countStars >= MIN_STARS_FOR_STORE)
			{
				Application.OpenURL(PlatformUtils.GetAppStoreLink());
			}
			else
			{
				ShowSupportScreen();
			}	
		}

		private void ShowSupportScreen()
		{
			MRGS.MRGSObdeLorSupport.getInstance().Secret = "YOUR_SUPPORT_SECRET";
			MRGS.MRGSObdeLorSupport.getInstance().show("ticketcreatereview", "YOUR_SUPPORT_APP_ID");
		}

		[UsedImplicitly]
		public void OnLaterPress()
		{
			UIManager.CloseScreen(ScreenType.RateUsScreen);
		}
	}
}
