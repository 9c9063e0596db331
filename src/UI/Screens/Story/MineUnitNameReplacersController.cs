/*
 * Reassigns tutorial identifiers on mine globe points whenever the mine server data updates or the
 * globe is shown. It collects the active replacers and finds the highest mined count among points
 * within helicopter range. It then tags unbuilt points in range as buildable, tags built points
 * that match that maximum as the mine point, and clears the rest. Finally it asks the story
 * controller to refresh its interface map.
 */
using System.Linq;
using Assets.Scripts.Common;
using ServerSide;
using UI.Screens.BaseMission;
using UI.Screens.Dialog;
using UnityEngine;

namespace UI.Screens.Story
{
    public class MineUnitNameReplacersController : MonoBehaviour
    {
        private Yarx.CompositeDisposable _subscriptions;

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void Awake()
        {
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe("MinesServerInformations.Updated", UpdateIdentifiers));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("GlobeUIController.globeShowed", UpdateIdentifiers));
        }

        private static void UpdateIdentifiers()
        {
            // Every replacer needs a GlobePoint component, because its Data.Id is read here and in
            // both loops below.
            var interactiveUnits = MineUnitNameReplacer.GetAllActiveReplacers().OrderBy(item => item.GetComponent<GlobePoint>().Data.Id).ToList();

            // Max over an empty int sequence throws, so the method returns early; the interface
            // map is then not refreshed.
            if (interactiveUnits.Count == 0)
            {
                return;
            }

            var storage = ServerData.Storage.GetStorage();
            var userInfo = UserInfo.GetUserInfo();
            var maxDistance = ServerData.HelicopterUtils.GetHelicopterModifiedDistance();
            // Points without user data or beyond the helicopter range count as 0; if all are 0,
            // every built point ties for the maximum.
            var maxMinedCount = interactiveUnits.Max(item =>
            {
                var id = item.GetComponent<GlobePoint>().Data.Id;

                if (userInfo.Mines.UserPointByGlobePointId.ContainsKey(id)
                    && storage.GlobePoints[userInfo.Mines.UserPointByGlobePointId[id].GlobePointId].Distance <= maxDistance)
                {
                    return userInfo.Mines.UserPointByGlobePointId[id].MinedCount.CurrentValue;
                }

                return 0;
            });

            foreach (var interactiveUnit in interactiveUnits)
            {
                var id = interactiveUnit.GetComponent<GlobePoint>().Data.Id;

                // Points with no user entry keep whatever identifier they already had.
                if (!userInfo.Mines.UserPointByGlobePointId.ContainsKey(id))
                {
                    continue;
                }

                var mine = userInfo.Mines.UserPointByGlobePointId[id];
                var globePoint = storage.GlobePoints[mine.GlobePointId];

                // TutorialUnit is preferred, with TutorialElement as a fallback; both are set
                // through IHaveIdentifier.
                var tutorialUnit = (IHaveIdentifier) interactiveUnit.GetComponent<TutorialUnit>() ?? interactiveUnit.GetComponent<TutorialElement>();

                if (globePoint.Distance > maxDistance)
                {
                    tutorialUnit.Identifier = string.Empty;
                    continue;
                }

                // An unbuilt point in range becomes buildable whatever its mined count.
                if (!mine.IsMineBuilded.CurrentValue)
                {
                    tutorialUnit.Identifier = "BuildableMinePoint";
                    continue;
                }

                // Ties are allowed. With counts 5, 5 and 2, both 5s get MinePoint and the 2 is
                // cleared.
                if (mine.MinedCount.CurrentValue == maxMinedCount)
                {
                    tutorialUnit.Identifier = "MinePoint";
                    continue;
                }

                tutorialUnit.Identifier = string.Empty;
            }

            CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
        }
    }
}
