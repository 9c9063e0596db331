/*
 * Sets a control point's type by running a fixed chain of updaters, each pairing a test with the
 * type it writes.
 */
using ServerData;
using Yarx.Subjects;

namespace ServerSide.UserInfoComponents
{
    public sealed class ControlPointUpdater
    {
        private readonly IControlPointUpdater[] _updaters =
        {
            new TerrorPointUpdater(),
            new FailedTerrorPointUpdater(),
            new StashPointUpdater(),
            new DefaultPointUpdater()
        };

        public void Update(UserInfo userInfo, ControlPoint point)
        {
            // Updaters run in array order and the loop does not stop at the first match, so the
            // array order decides which type is written last.
            foreach (var updater in _updaters)
            {
                if (!updater.CanUpdate(userInfo, point))
                {
                    continue;
                }

                updater.Update(point);
            }
        }
    }
}
