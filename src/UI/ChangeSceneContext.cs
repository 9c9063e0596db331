/*
 * Carries the direction and target base scene type for a scene change.
 */
using UI.Screens;

namespace UI {
    public class ChangeSceneContext {
        public bool IsLeftDirection;

        public BottomConroller.BaseSceneType LoadingScene;
    }
}
