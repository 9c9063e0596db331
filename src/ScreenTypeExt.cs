/*
 * Extension predicates on ScreenType that decide whether a screen is the base one or shows the
 * bottom panel.
 */
using System.Collections.Generic;

public static class ScreenTypeExt {
    public static bool IsBaseScreen(this ScreenType screen) {
        return screen == ScreenType.Base;
    }

    public static bool NeedShowBottomPanel(this ScreenType screen) {
        // The base screen and the three tutorial highlight wrappers show the panel; any other
        // value returns false.
        var bottomPanelScreens = new List<ScreenType>() {
            ScreenType.Base,
            ScreenType.TutorialHighlightButtonWrapper,
            ScreenType.TutorialHighlightUnitWrapper,
            ScreenType.TutorialHighlightElementWrapper
        };
        return bottomPanelScreens.Contains(screen);
    }
}
