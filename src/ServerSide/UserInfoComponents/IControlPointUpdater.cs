/*
 * Pairs a per-user check on a control point with an update of that point.
 */
using ServerSide;

namespace ServerSide.UserInfoComponents
{
    public interface IControlPointUpdater
    {
        bool CanUpdate(UserInfo userInfo, ControlPoint point);

        void Update(ControlPoint point);
    }
}
