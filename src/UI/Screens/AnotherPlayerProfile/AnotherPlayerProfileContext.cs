/*
 * Immutable set of arguments for opening another player's profile: the page to show first, the
 * parsed player data and whether light probes are applied.
 */
namespace UI.Screens.AnotherPlayerProfile
{
    public class AnotherPlayerProfileContext
    {
        public AnotherPlayerProfileContext(PageType pageType, AnotherPlayerProfileData userData, bool applyLightprobes)
        {
            PageToShow = pageType;
            UserData = userData;
            ApplyLightprobes = applyLightprobes;
        }

        public PageType PageToShow { get; private set; }
        public AnotherPlayerProfileData UserData { get; private set; }
        public bool ApplyLightprobes { get; private set; }
    }
}
