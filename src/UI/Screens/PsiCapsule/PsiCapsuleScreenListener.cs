/*
 * Watches screen open and close events. When the psi capsule screen closes after the user's psi
 * power has changed, it opens a popup with the PSI_POWER skill and the gained amount. The value is
 * snapshotted on open and compared on close.
 */
using ServerData;
using ServerSide;
using UnityEngine;
using Yarx;

namespace UI.Screens.PsiCapsule
{
    public class PsiCapsuleScreenListener : MonoBehaviour
	{
	    private CompositeDisposable _subscriptions;
	    private Yarx.Subjects.UnityBehavior<int> _psiPower;
	    private int _initialPsiPowerValue;
		
		private void Awake()
		{
			_subscriptions = new CompositeDisposable
			{
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenOpened", OnScreenOpened),
				CommandsStreams.Main.Subscribe<ScreenType>("UIManager.screenClosed", OnScreenClosed)
			};
		}

		private void OnDestroy()
		{
			Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
		}

	    private void OnScreenOpened(ScreenType screenType)
	    {
		    if (screenType != ScreenType.PsiCapsuleScreen)
			    return;
		    _psiPower = UserInfo.GetUserInfo().PsiPower;
		    _initialPsiPowerValue = _psiPower.CurrentValue;
	    }
		
	    private void OnScreenClosed(ScreenType screenType)
	    {
		    if (screenType != ScreenType.PsiCapsuleScreen)
			    return;
	        // _psiPower is only set by the matching open event. Example: 40 on open and 45 on
	        // close sends a difference of 5; equal values open nothing.
	        int currentPsiPowerValue = _psiPower.CurrentValue;
            if (currentPsiPowerValue == _initialPsiPowerValue) 
                return;
		    Skill psiSkill = Storage.GetStorage().GetSkill("PSI_POWER");
		    const string hintBonusString = "NewBonus_PsyHint";
		    UIManager.OpenScreen(ScreenType.WeaponExperiencePopup, 
			    Assets.Scripts.Common.Utils.WrapToContext(psiSkill, currentPsiPowerValue - _initialPsiPowerValue, hintBonusString), false, false);
	    }
	}
}
