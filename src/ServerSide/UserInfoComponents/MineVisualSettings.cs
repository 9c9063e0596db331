/*
 * Groups three reactive display flags for a mine point, all starting false, which UI code can set
 * and observe independently.
 */
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public class MineVisualSettings
    {
        public UnityBehavior<bool> IsInProgress;
        public UnityBehavior<bool> ShowActivation;
        public UnityBehavior<bool> HidePointCrosshair;

        public MineVisualSettings()
        {
            IsInProgress = new UnityBehavior<bool>(false);
            ShowActivation = new UnityBehavior<bool>(false);
            HidePointCrosshair = new UnityBehavior<bool>(false);
        }
    }
}
