/*
 * Drone globe point controller for the user's stash points. It draws all of them with a single
 * prefab and reports the Stash point type.
 */
using ServerSide;
using ServerSide.UserInfoComponents;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class StashesGlobePoints : DroneGlobePointController<StashInfo>
    {
        public StashesGlobePoints(UserInfo userInfo, GameObject stashPrefab, IPointController pointController)
            : base(new SimplePointProvider<StashInfo>(stashPrefab),
                pointController,
                userInfo.Stashes.Points)
        {
        }

        public override DronePointType Type
        {
            get { return DronePointType.Stash; }
        }
    }
}
