/*
 * Swaps the defeat splash screen's setup for a context-driven one. The fraction and the
 * show-from-alpha flag come from an EditableSplashScreenInitContext instead of game state. The
 * exit animation does nothing.
 */
using Assets.Scripts.Common;
using UI.Screens.FightExit;
using UnityEngine;

namespace Tools.EditableSplashScreen
{
    public class EditablePveDefeatSplashScreen : PveDefeatSplashScreen
    {
        private EditableSplashScreenInitContext _initContext;

        protected override void Initialize(object context)
        {
            _initContext = Utils.GetFromContext<EditableSplashScreenInitContext>(context);
            base.Initialize(_initContext.ShouldShowFromAlpha);
        }

        protected override void LoadFractionBackground()
        {
            _background.sprite = Resources.Load<Sprite>(_initContext.Fraction.DefeatLoadingBackground);
        }

        protected override void OnExitAnimation()
        {
        }
    }
}
