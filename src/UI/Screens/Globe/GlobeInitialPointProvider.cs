/*
 * Decides which globe point the globe screen opens on. Each entry command resolves a point id from
 * user and storage data and passes it to ShowPoint. The entry commands are a globe click or a
 * finished mine, terror, mission or base defence. Most of them fall back to common priorities when
 * their own lookup finds nothing. Common priority uses the widget's reported target, else the
 * easiest terror among the known points, else the first playable mission point, else -1. ShowPoint
 * publishes the focus command at once and opens the globe screen in late update, waiting for any
 * running screen flow to finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Common.Scheduler;
using GamePlay;
using Newtonsoft.Json;
using ServerData;
using ServerSide;
using ServerSide.UserInfoComponents;
using UI.Screens.BaseMission;
using UI.Screens.Common;
using UnityEngine;
using Yarx;
using MineInfo = ServerSide.UserInfoComponents.MineInfo;

namespace UI.Screens.Globe
{
    public class GlobeInitialPointProvider : IDisposable
    {
        public const string EVENT_FOCUS_ON_POINT = "GlobeInitialPointProvider.EventFocusOnPoint";
        public const string EVENT_OPEN_FROM_GLOBE_CLICK = "GlobeInitialPointProvider.EventOpenFromBase";
        public const string EVENT_OPEN_FROM_MINE_FINISH = "GlobeInitialPointProvider.EventOpenFromMineFinish";
        public const string EVENT_OPEN_COMPLETED_TERROR = "GlobeInitialPointProvider.EventOpenAfterTerrorFail";
        public const string EVENT_OPEN_FROM_TERROR_FINISH = "GlobeInitialPointProvider.EventOpenFromTerrorFinish";
        public const string EVENT_OPEN_FROM_MISSION = "GlobeInitialPointProvider.EventOpenFromMission";
        public const string EVENT_GET_POINT_ID_WITH_COMMON_PRIORITY = "GlobeInitialPointProvider.GetGlobePointIdWithCommonPriority";
        public const string EVENT_OPEN_FROM_BASE_DEFENCE_FINISH = "GlobeInitialPointProvider.EventOpenFromBaseDefenceFinish";

        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Scene objects expected to carry a GlobePoint component; they are read when computing
        /// common priority.
        /// </summary>
        private readonly List<GameObject> _points;
        private readonly UserInfo _userInfo;
        /// <summary>
        /// Stays -1 until GlobeWidget reports a target. After that, common priority returns it
        /// ahead of any search.
        /// </summary>
        private int _targetPointId = -1;
        private readonly Storage _storage;
        /// <summary>
        /// Static, so every instance shares one pending wait for a screen flow to finish.
        /// </summary>
        private static IDisposable _onFlowFinishSubscription;


        public GlobeInitialPointProvider(List<GameObject> points)
        {
            _points = points;
            _userInfo = UserInfo.GetUserInfo();
            _storage = Storage.GetStorage();
            _subscriptions = new CompositeDisposable()
            {
                CommandsStreams.Main.Subscribe(EVENT_OPEN_FROM_GLOBE_CLICK, OpenGlobePointWithCommonPriorities),
                CommandsStreams.Main.Subscribe(EVENT_OPEN_FROM_TERROR_FINISH, OpenGlobePointWithCommonPriorities),
                CommandsStreams.Main.Subscribe<int, bool>(EVENT_OPEN_FROM_MINE_FINISH, OpenMineGlobePoint),
                CommandsStreams.Main.Subscribe<int>(EVENT_OPEN_FROM_MISSION, OpenGlobePointWithMission),
                CommandsStreams.Main.Subscribe<int>("GlobeWidget.TargetPointChanged", OnTargetPointChanged),
                CommandsStreams.Main.Subscribe<int>(EVENT_OPEN_COMPLETED_TERROR, OpenFailedTerror),
                CommandsStreams.Main.Subscribe(EVENT_OPEN_FROM_BASE_DEFENCE_FINISH, OpenBaseDefencePoint),
                CommandsStreams.Main.Subscribe<Action<int>>(EVENT_GET_POINT_ID_WITH_COMMON_PRIORITY, OnGetPointWithCommonPriority)
            };
        }

        private void OnGetPointWithCommonPriority(Action<int> returnPoint)
        {
            // Lets other code ask for the priority id through the command stream. This answer
            // ignores _targetPointId.
            returnPoint.SafeInvoke(GetGlobePointIdWithCommonPriority());
        }

        private void OpenBaseDefencePoint()
        {
            // Only the first enemy base is used, and with none, common priorities apply.
            EnemyBaseInfo globePoint = _userInfo.EnemyBases.Points.FirstOrDefault();
            if (globePoint == null)
            {
                OpenGlobePointWithCommonPriorities();
                return;
            }
            var pointId = globePoint.GlobePointId;
            ShowPoint(pointId);
        }

        private void OpenFailedTerror(int terrorId)
        {
            var currentUserInfo = UserInfo.GetUserInfo();
            // A failed terror entry for this id wins. Otherwise the terror point of the last fight
            // is used, and when that is -1 too, common priorities decide.
            var terrorInfo = currentUserInfo.FailedTerrors.Points.Find(point => point.TerrorId == terrorId);
            if (terrorInfo != null)
            {
                ShowPoint(terrorInfo.GlobePointId);
                return;
            }
            var terrorPointId = LastFightInformation.GetLastTerrorPointId();
            if (terrorPointId == -1)
            {
                OpenGlobePointWithCommonPriorities();
            }
            else
            {
                ShowPoint(terrorPointId);
            }
        }

        private void OnTargetPointChanged(int pointId)
        {
            _targetPointId = pointId;
        }

        private void OpenMineGlobePoint(int mineId, bool isActivated)
        {
            MineInfo foundedMinesInformation = _userInfo.Mines.Points.FirstOrDefault(someMine => someMine.Id == mineId);
            if (foundedMinesInformation == null)
            {
                OpenGlobePointWithCommonPriorities();
                return;
            }
            // Both flags get isActivated. With true, GlobeMinePoint plays its activation sequence,
            // which later clears the crosshair flag again.
            foundedMinesInformation.Visual.ShowActivation.OnNext(isActivated);
            foundedMinesInformation.Visual.HidePointCrosshair.OnNext(isActivated);
            int pointId = foundedMinesInformation.GlobePointId;
            ShowPoint(pointId);
        }

        private void OpenGlobePointWithMission(int missionId)
        {
            ServerData.Mission foundedMission = _storage.Missions.FindValue(missionItem => missionItem.Id == missionId);
            // A mission that is missing or not playable opens the globe with -1 instead of falling
            // back to common priorities.
            ShowPoint(foundedMission != null && foundedMission.IsAvailableToPlay(_userInfo) ? foundedMission.Point.Id : -1);
        }

        private void OpenGlobePointWithCommonPriorities()
        {
            if (_targetPointId != -1)
            {
                ShowPoint(_targetPointId);
                return;
            }
            var id = GetGlobePointIdWithCommonPriority();
            ShowPoint(id);
        }

        private int GetGlobePointIdWithCommonPriority()
        {
            List<GlobePoint> globePoints = _points.ConvertAll(point => point.GetComponent<GlobePoint>());
            TerrorInfo.Point easiestTerror = FocusLastFightController.FindEasiestTerror(_storage, _userInfo);
            if (easiestTerror != null)
            {
                // The easiest terror counts only when its point is among the provided points.
                GlobePoint point = globePoints.Find(x => x.Data.Id == easiestTerror.PointId);
                if (point != null)
                {
                    return point.Data.Id;
                }
            }
            GlobePoint firstAvaliableMissionPoint = FindAvaliableMissionPoint(globePoints);
            if (firstAvaliableMissionPoint != null)
            {
                return firstAvaliableMissionPoint.Data.Id;
            }
            return -1;
        }

        private GlobePoint FindAvaliableMissionPoint(List<GlobePoint> points)
        {
            // Goes through the mission points in list order and returns the first whose mission is
            // available to play and has production ready. Points without a matching mission are
            // skipped.
            List<GlobePoint> missionPoints = points.FindAll(globePoint => globePoint.Data.GetCurrentType() == GlobePoints.TypeE.mission);
            foreach (GlobePoint pointItem in missionPoints)
            {
                ServerData.Mission mission = _storage.Missions.FindValue(missionItem =>
                {
                    GlobePoints missionPoint = missionItem.Point;
                    GlobePoints itemPoint = pointItem.Data;
                    return missionPoint != null && itemPoint != null && missionPoint.Id == itemPoint.Id;
                });

                if (mission == null || !mission.IsAvailableToPlay(_userInfo))
                {
                    continue;
                }
                var isMissingProduce = !mission.ProductionReady;
                if (isMissingProduce)
                {
                    continue;
                }
                return pointItem;
            }
            return null;
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private static void ShowPoint(int pointId)
        {
            // Focus is published immediately, while opening the screen is deferred to the late
            // update of the current frame.
            CommandsStreams.Main.OnNext(EVENT_FOCUS_ON_POINT, pointId);
            var action = ScheduledActionFactory.CreateCurrentFrameAction(() =>
            {
                if (UIManager.IsFlowRunning())
                {
                    // Any earlier pending wait is dropped, so if two points are requested during
                    // one flow, only the last opens the globe.
                    Utils.DisposeAndSetNull(ref _onFlowFinishSubscription);
                    const string currentEvent = "UIManager.EVENT_FLOW_SCREENS_FINISHED";
                    _onFlowFinishSubscription = CommandsStreams.Main.Subscribe(currentEvent, () =>
                    {
                        // The subscription removes itself on the first flow finish, so the screen
                        // opens once.
                        Utils.DisposeAndSetNull(ref _onFlowFinishSubscription);
                        // The pointId captured from ShowPoint's argument becomes the screen
                        // context, which GlobeScreen reads as its fallback starting point.
                        UIManager.OpenScreen(ScreenType.GlobeScreen, Utils.WrapToContext(pointId), true);
                    });
                }
                else
                {
                    UIManager.OpenScreen(ScreenType.GlobeScreen, Utils.WrapToContext(pointId), true);
                }
            });

            CommandsStreams.Main.OnNext("SchedulerBehaviour.ScheduleActionOnLateUpdate", action);
        }
    }
}
