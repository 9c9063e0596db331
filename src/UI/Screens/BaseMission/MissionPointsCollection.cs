/*
 * Keeps one globe marker for each mission that the user can play and whose point is reachable. The
 * set is rebuilt on construction and whenever the main command stream publishes
 * "UserInfo.MissionsUpdated". Each rebuild removes markers for missions that no longer pass the
 * filter and adds markers for missions that newly pass it. It then publishes the base class
 * visibility-update event. The mission-to-marker dictionary is the state that the rebuild, the
 * visibility toggle and disposal all share.
 */
using System.Linq;
using Yarx.Subjects;

namespace UI.Screens.BaseMission
{
    public sealed class MissionPointsCollection : GlobePointsCollection
    {
        private readonly ServerSide.UserInfo _userInfo;
        private readonly ServerData.Storage  _storage;
        private readonly GlobeView           _globeView;

        private System.IDisposable _missionsProgressSubscription;
        /// <summary>
        /// Keyed by the mission object itself, so the Except call in UpdateMissionPoints compares
        /// missions with the same equality as these keys.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ServerData.Mission, GlobePoint> _missionPoints =
            new System.Collections.Generic.Dictionary<ServerData.Mission, GlobePoint>();

        public MissionPointsCollection(
            ServerSide.UserInfo userInfo,
            ServerData.Storage  storage,
            GlobeView           globeView)
        {
            _userInfo = userInfo;
            _storage  = storage;
            _globeView = globeView;

            _missionsProgressSubscription =
                CommandsStreams.Main.Subscribe("UserInfo.MissionsUpdated", () => UpdateMissionPoints());

            UpdateMissionPoints();
        }

        public override bool IsVisible => _missionPoints.Count > 0;
        /// <summary>
        /// First throws on an empty dictionary, so this is only usable while IsVisible is true.
        /// </summary>
        public override GlobePoint TargetGlobePoint => _missionPoints.Values.First();

        private void UpdateMissionPoints()
        {
            // Update/Add
            System.Collections.Generic.Dictionary<int, ServerData.Mission>.ValueCollection serverMissions = _storage.Missions.Values;
            // This is a lazy query, so the playability and reachability checks run once inside the
            // Except call and again in the add loop.
            var availableMissions =
                serverMissions.Where(mission => mission.IsAvailableToPlay(_userInfo) && mission.Point.IsReachable(_userInfo));
            // Remove
            System.Collections.Generic.List<ServerData.Mission> obsoletePoints = _missionPoints.Keys.Except(availableMissions).ToList();
            foreach (ServerData.Mission obsoletePointMission in obsoletePoints)
            {
                GlobePoint obsoletePoint = _missionPoints[obsoletePointMission];
                _globeView.RemovePoint(obsoletePoint);
                _missionPoints.Remove(obsoletePointMission);
            }
            
            foreach (ServerData.Mission availableMission in availableMissions)
            {
                ServerData.GlobePoints serverPoint = availableMission.Point;

                // A mission that already has a marker keeps it, so repeated rebuilds do not create
                // duplicate markers.
                if (_missionPoints.ContainsKey(availableMission))
                {
                    continue;
                }

                _missionPoints[availableMission] = _globeView.AddPoint(
                    serverPoint,
                    ServerData.GlobePoints.TypeE.mission
                );
            }

            CommandsStreams.Main.OnNext(EVENT_UPDATE_POINTS_VISIBILITY, false);
        }
        
        public override void Dispose()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _missionsProgressSubscription);
            foreach (GlobePoint globePoint in _missionPoints.Values)
            {
                _globeView.RemovePoint(globePoint);
            }
            _missionPoints.Clear();
        }

        public override void TogglePointsVisibility(bool visible, bool immediate)
        {
            foreach (GlobePoint globePoint in _missionPoints.Values)
            {
                ToggleVisibility(globePoint, visible, immediate);
            }
        }
    }
}
