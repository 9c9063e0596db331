/*
 * Shows the big-image fight loading splash for Mine and Terror PvE games. Each SplashScreenInfo in
 * the composite context sets the picture, then sets the animator State to 1 with the mine resource
 * icon, or to 0 with terror stars initialised from the complexity. Blend out fires the FadeOut
 * trigger before running the base blend out.
 */
using Assets.Scripts.Common;
using ServerData;
using UI.Screens.FightPrepare.Assault;
using UI.Screens.SplashScreen;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens.FightLoad
{
    [UiScreen(Type = ScreenType.FightLoadBigImage)]
    public class FightLoadScreenBigImage : AbstractSplashScreen
    {
        [SerializeField]
        private Image _picture;
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private TerrorAssaultStarItems _terrorStars;
        [SerializeField]
        private Image _mineResourceIcon;

        private ScreenType _screenType;

        protected override ScreenType ScreenType
        {
            get { return ScreenType.FightLoadBigImage; }
        }

        protected override void Initialize(object context)
        {
            var splashContext = context.GetFromContext<SplashScreenContext.CompositeSplashScreenContext>();
            // With no composite context, nothing is changed.
            if (splashContext == null) return;
            foreach (var splashScreenContext in splashContext)
            {
                SplashScreenContextMatcher
                    .Match(splashScreenContext)
                    .IsMatch((SplashScreenContext<SplashScreenInfo> c) => InitWithContext(c.Value));
            }
        }
        private void InitWithContext(SplashScreenInfo info)
        {
            if (info == null) return;

            _picture.sprite = Resources.Load<Sprite>(info.Picture);
            // The game type selects both the animator state and which of the two widgets is
            // filled.
            switch (info.PveType)
            {
                case global::LocalGameType.Mine:
                    _animator.SetInteger("State", 1);
                    _mineResourceIcon.sprite = info.MineResource.LoadSmallIcon();
                    break;
                case global::LocalGameType.Terror:
                    _animator.SetInteger("State", 0);
                    _terrorStars.Init(info.Complexity);
                    break;
                default:
                    // Any other PvE type throws here, after the picture has already been assigned.
                    throw new System.ArgumentOutOfRangeException("infoPveType", info.PveType, null);
            }
        }

        [Hide("fadeOutTime")]
        protected override void OnBlendOut()
        {
            _animator.SetTrigger("FadeOut");
            base.OnBlendOut();
        }
    }
}
