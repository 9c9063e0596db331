/*
 * Places an extra terror marker at the globe point of the last recorded terror assault and plays
 * its destruction animation using the fight's victory flag. The check runs once in the constructor
 * and again each time the assault view reports that it has finished. A marker is added only when
 * stored data exists, a last terror point id other than -1 is recorded, the mission's local game
 * is of terror type, and the user has no failed-terror entry for that game. When the marker this
 * controller created reports being hidden, the recorded last terror point id is cleared. Dispose
 * releases both stream subscriptions.
 */
using Assets.Scripts.Common;
using static CommandsStreams;
using GamePlay;
using ServerData;
using ServerSide;
using UI.Screens.Globe;
using UnityEngine;

namespace UI.Screens.BaseMission
{
    public class FakeFailedTerrorPointController
    {
        private GlobeUIController.TerrorPointItem[] _terrorPoints;
        private IPointController _pointController;
        private UI.Screens.Globe.TerrorPoint _fakeTerrorPoint;
        private Yarx.CompositeDisposable _subscriptions;

        public FakeFailedTerrorPointController(GlobeUIController.TerrorPointItem[] terrorPoints, IPointController pointController)
        {
            _pointController = pointController;
            _terrorPoints = terrorPoints;

            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<UI.Screens.Globe.TerrorPoint>("TerrorPoint.hidden", DestroyTerrorPoint),
                CommandsStreams.Main.Subscribe("TerrorAssaultView.Finish", OnTerrorAssaultFinish)
            };

            // Checking here lets the marker appear without waiting for a finish event.
            if (ShouldAddFakeTerror())
                AddFakeTerror();
        }

        private void OnTerrorAssaultFinish()
        {
            if (ShouldAddFakeTerror())
                AddFakeTerror();

            // After the marker is handled, the globe is asked to show the last fight point, but
            // only if the focus rules allow it for this fight.
            var fightInfo = LastFightInformation.LoadFightInfo();

            var canFocus = FocusLastFightController.CanFocusOnLastPoint(Storage.GetStorage(), UserInfo.GetUserInfo(), fightInfo);
            if (canFocus)
                CommandsStreams.Main.OnNext("GlobeUIController.EventShowLastFightPointAfterLoading", fightInfo);
        }

        private void DestroyTerrorPoint(TerrorPoint terrorPoint)
        {
            // Only the marker this controller created clears the id. Any other hidden terror point
            // is ignored.
            if (terrorPoint == _fakeTerrorPoint)
                LastFightInformation.ClearLastTerrorPointId();
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void AddFakeTerror()
        {
            var pointId = LastFightInformation.GetLastTerrorPointId();
            var fightInfo = LastFightInformation.LoadFightInfo();
            var storage = Storage.GetStorage();
            var storagePoint = storage.GlobePoints[pointId];
            // The terror level is the complexity of the mission's terror type. The first entry in
            // _terrorPoints with that level supplies the prefab. If no entry matches, nothing is
            // added and _fakeTerrorPoint keeps its previous value.
            var terrorLevel = Storage.GetStorage().Terrors[fightInfo.MissionId].Type.Complexity;

            foreach (var item in _terrorPoints)
            {
                if (item.TerrorLevel == terrorLevel)
                {
                    var point = _pointController.AddPoint(item.PointPrefab, storagePoint);
                    _fakeTerrorPoint = point.GetComponent<TerrorPoint>();
                    _fakeTerrorPoint.ShowDestroing(fightInfo.IsVictory, item.TerrorLevel);
                    return;
                }
            }
        }

        private bool ShouldAddFakeTerror()
        {
            var storage = Storage.GetStorage();

            if (storage == null)
                return false;

            // -1 means no terror assault has been recorded.
            var hasStartedAssault = LastFightInformation.GetLastTerrorPointId() != -1;

            if (!hasStartedAssault)
                return false;

            var fightInfo = LastFightInformation.LoadFightInfo();

            var localGame = Storage.GetStorage().GetLocalGame(fightInfo.MissionId);
            if (localGame == null)
                return false;

            var isTerror = localGame.GetPveType() == LocalGameType.Terror;

            if (isTerror)
            {
                var failedTerrors = UserInfo.GetUserInfo().FailedTerrors.Points;
                // If the user already has a failed-terror entry for this game's id, no extra
                // marker is shown. The method returns true only when no such entry is found.
                var failedTerrorInfo = failedTerrors.Find(p=> p.TerrorId == localGame.GetId());
                return failedTerrorInfo == null;
            }
            return false;
        }
    }
}
