/*
 * Screen flow step that opens the contraband store and keeps the flow waiting until that screen
 * reports closed, unless it is not requested or already shown.
 */
using System.Collections;
using Assets.Scripts.Common;
using ServerSide;
using UI.Screens.Citadel;

namespace UI
{
    public class ContrabandScreenController : AbstractScreenController
    {
        public static bool ShouldShow = false;
        
        private bool _contrabandStoreClosed;
        
        protected override ScreenType TargetScreenType => ScreenType.ContrabandStore;
        
        /// <summary>
        /// The closed flag is cleared on each run, so a close from an earlier run cannot end this
        /// wait. The coroutine finishes only after OnScreenClosed sets the flag.
        /// </summary>
        protected override IEnumerator FlowScreens(UserInfo userInfo)
        {
            UIManager.OpenScreen(ScreenType.ContrabandStore, Utils.WrapToContext(false));
            _contrabandStoreClosed = false;
            
            while (!_contrabandStoreClosed)
            {
                yield return null;
            }
        }

        /// <summary>
        /// The store is skipped unless ShouldShow is set, and also whenever
        /// ContrabandScreen.IsShown is true.
        /// </summary>
        protected override bool ShouldSkipScreen(UserInfo userInfo)
        {
            return !ShouldShow || ContrabandScreen.IsShown;
        }

        protected override void OnScreenClosed()
        {
            _contrabandStoreClosed = true;
        }
    }
}
