// The engine's part of the invitation banner's animator: the banner, and its button, shows only while the notifier runs, so
// a tap reaches the notifier's handler only then.
using UI.Screens.FightPrepare.Coop;

namespace Example
{
    internal class InviteBannerButton : UnityEngine.MonoBehaviour
    {
        public CoopPvpNotifier Notifier;

        public void OnClick()
        {
            if (Notifier.enabled)
            {
                Notifier.OnClick();
            }
        }
    }
}
