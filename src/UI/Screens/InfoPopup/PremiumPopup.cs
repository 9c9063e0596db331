/*
 * PremiumContext holds two flags, set once in the constructor. PremiumInfoView is the premium
 * popup screen and runs the base info popup's context setup.
 */
using Assets.Scripts.Common;
using UI.Screens.PlayerProfile;
using ServerSide;
using Yarx;

namespace UI.Screens.InfoPopup 
{
	public class PremiumContext
	{
		public PremiumContext(bool isFake, bool isReceivedByPremium)
		{
			IsReceivedByPremium = isReceivedByPremium;
			IsFake				= isFake;
		}

		public bool IsFake { get; private set; }
		public bool IsReceivedByPremium { get; private set; }
	}

    [UiScreen(Type = ScreenType.PremiumPopup)]
    public class PremiumInfoView : BaseInfoPopupView 
	{
		public override void InitWithContext(object context)
		{
			base.InitWithContext(context);
			context							= GetNeededContext(context);
		}
	}
}
