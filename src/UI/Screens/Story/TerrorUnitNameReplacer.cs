/*
 * Marks globe terror points for the tutorial: every active replacer's element gets the identifier
 * TerrorPoint, and the one judged easiest and nearest gets MinLevelTerrorPoint. Replacers are
 * found by a broadcast that each one answers only while active in the hierarchy. Terror point
 * updates and globe display trigger the static update, which ends by asking StoryController to
 * refresh its interface map.
 */
namespace UI.Screens.Story {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Assets.Scripts.Common;

    using ServerData;

    using ServerSide;

    using UI.Screens.BaseMission;
    using UI.Screens.Dialog;

    using UnityEngine;

    using Yarx;

    public class TerrorUnitNameReplacer : MonoBehaviour {
        private const string EVENT_GET_REPLACER = "TerrorUnitNameReplacer.EventGetReplacer";

        private CompositeDisposable _subscriptions;

        private void OnDestroy() { Utils.DisposeAndSetNull(ref this._subscriptions); }

        private void Awake() {
            this._subscriptions = new CompositeDisposable();
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe<Action<TerrorUnitNameReplacer>>(
                    EVENT_GET_REPLACER,
                    this.OnGetReplacer));
            // Every instance subscribes the same static method, so one event runs the update once
            // per awake replacer.
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe(
                    "TerrorInfo.EventTerrorPointsUpdates",
                    UpdateIdentifiers));
            this._subscriptions.Add(
                CommandsStreams.Main.Subscribe(
                    "GlobeUIController.globeShowed", 
                    UpdateIdentifiers));
        }

        private void OnGetReplacer(Action<TerrorUnitNameReplacer> callback) {
            if (this.gameObject.activeInHierarchy) {
                callback(this);
            }
        }

        private static void UpdateIdentifiers() {
            List<TerrorUnitNameReplacer> replacers = GetAllActiveReplacers();
            if (replacers.Count == 0) {
                return;
            }

            Storage storage = Storage.GetStorage();
            UserInfo userInfo = UserInfo.GetUserInfo();
            int userDistance = HelicopterUtils.GetHelicopterModifiedDistance();

            foreach (TerrorUnitNameReplacer replacer in replacers) {
                // Uses the TutorialUnit when present, else the TutorialElement; all replacers are
                // reset here before one is promoted below.
                IHaveIdentifier tutorialElement =
                    replacer.GetComponent<TutorialUnit>() as IHaveIdentifier ??
                    replacer.GetComponent<TutorialElement>();
                tutorialElement.Identifier = "TerrorPoint";
            }

            GlobePoints basePoint = storage.GlobePoints.Values.ToList().Find(
                item => item.GetCurrentType()
                        == GlobePoints.TypeE.blakeBase);

            // The sort key is terror complexity times 1000 plus straight-line distance from the
            // base point, so complexity outweighs any distance gap under 1000. For example,
            // complexity 2 at distance 35.5 gives 2035.5 and beats complexity 3 at distance 0.
            // Points without terror info, or beyond the helicopter's reach, sort last at
            // int.MaxValue. If every key is int.MaxValue, the first replacer collected wins.
            TerrorUnitNameReplacer minLevelReplacer = replacers.OrderBy(
                item => {
                    ServerSide.UserInfoComponents.TerrorInfo.Point point =
                        userInfo.TerrorInfo.Points.Find(point1 => point1.PointId == item.GetComponent<GlobePoint>().Data.Id);
                    if (point == null) {
                        return int.MaxValue;
                    }

                    GlobePoints globePoint = storage.GlobePoints[point.PointId];
                    if (globePoint.Distance > userDistance) {
                        return int.MaxValue;
                    }

                    float distance = Mathf.Sqrt(
                        Mathf.Pow(globePoint.X - basePoint.X, 2)
                        + Mathf.Pow(globePoint.Y - basePoint.Y, 2));
                    return storage.Terrors[point.TerrorId].Type.Complexity * 1000 + distance;
                }).First();
            IHaveIdentifier identifier =
                minLevelReplacer.GetComponent<TutorialUnit>() as IHaveIdentifier ??
                minLevelReplacer.GetComponent<TutorialElement>();
            identifier.Identifier = "MinLevelTerrorPoint";

            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
        }

        /// <summary>
        /// Collects the replacers that answer during this OnNext call; inactive ones do not add
        /// themselves.
        /// </summary>
        private static List<TerrorUnitNameReplacer> GetAllActiveReplacers() {
            List<TerrorUnitNameReplacer> allReplacers = new List<TerrorUnitNameReplacer>();
            CommandsStreams.Main.OnNext<Action<TerrorUnitNameReplacer>>(
                EVENT_GET_REPLACER,
                replacer => { allReplacers.Add(replacer); });
            return allReplacers;
        }
    }
}
