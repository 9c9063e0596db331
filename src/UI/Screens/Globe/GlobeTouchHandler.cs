/*
 * Clicks make the point provider open the globe at its common-priority point.
 */
using Assets.Scripts.Common;

namespace UI.Screens.Globe
{

public class GlobeTouchHandler : OpenScreenOnClick
{
    protected override void PerformClickAction()
    {
        CommandsStreams.Main.OnNext(GlobeInitialPointProvider.EVENT_OPEN_FROM_GLOBE_CLICK);
    }
}

}
