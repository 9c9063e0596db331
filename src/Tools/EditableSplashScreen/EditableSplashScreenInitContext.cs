/*
 * Carries the show-from-alpha flag and fraction into EditablePveDefeatSplashScreen.Initialize.
 */
using Assets.Scripts.Common;
using ServerData;

namespace Tools.EditableSplashScreen
{
    public class EditableSplashScreenInitContext
    {
        public Utils.Wrapper<bool> ShouldShowFromAlpha;
        public Fractions Fraction;
    }
}
