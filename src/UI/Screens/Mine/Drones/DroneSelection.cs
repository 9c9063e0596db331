/*
 * Builds and runs the drone list. Initialize fills the container with one DroneItem per slot in
 * sorted order, subscribes to server updates, select requests and each slot's state stream, and
 * selects a starting drone when the screen has no reward point. Taps arrive in OnDroneSelected
 * through each item's callback. A drone waiting to unload is collected, after a warehouse-capacity
 * popup when needed. A second tap on an idle drone sends it. A tap on another drone moves the
 * selection and publishes EVENT_DRONE_SELECTED for the panels. _initialized keeps the automatic
 * first selection from collecting or playing sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerSide;
using ServerSide.Commands;
using ServerSide.Responces;
using ServerSide.UserInfoComponents;
using UI.Screens.Common;
using UI.Screens.Story;
using UI.Screens.Tasks;
using UnityEngine;
using Yarx;
using Yarx.Subjects;
using Assets.Scripts.Common;
using BaseScene;

namespace UI.Screens.Mine.Drones
{
    public class DroneSelection : MonoBehaviour
    {
        [SerializeField]
        private ContainerManager _container;
        private DroneController  _droneController;
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Maps slot id to list item; entries are written by InitializeItem and replaced when the
        /// container is refilled.
        /// </summary>
        private readonly Dictionary<int, DroneItem> _droneItems = new Dictionary<int, DroneItem>();
        /// <summary>
        /// -1 means nothing is selected; it matches no slot, since slot ids start at 1.
        /// </summary>
        private int _selectedId = -1;
        /// <summary>
        /// False while Initialize builds the list and after disable, so OnDroneSelected skips
        /// collection and the select sound.
        /// </summary>
        private bool _initialized;
        
        private void OnDroneSelected(int droneId)
        {
            var isTheSameSelected   = _selectedId == droneId;
            var droneState          = _droneController.GetDroneState(droneId).CurrentValue;
            
            
            // Collection runs even when the drone was already selected, and the code then falls
            // through to the selection step below.
            if (_initialized && droneState.IsUnloadingState())
            {
                DroneInfo droneInfo = _droneController.GetDroneInfo(droneId);
                
                // When the warehouse can't take the cargo, the player confirms first: yes collects
                // anyway, no does nothing. The popup texts come from the Drone entry of the
                // warehouse limit phrases.
                if (!WarehouseHelper.IsEnoughCapacityInWarehouse(droneInfo))
                {
                    Action okAction = () => CollectResources(droneId);
                    Action nullAction = () => { };
                    Dictionary<string, string> learnMorePhrases = AdminInfo.WarehouseLimitPhrases["Drone"];

                    PopupArgs popupArgs = new PopupArgs(okAction, nullAction, learnMorePhrases["title"],
                                                        learnMorePhrases["content"])
                    {
                        ButtonYesPhrase = learnMorePhrases["yes"],
                        ButtonNoPhrase = learnMorePhrases["no"]
                    };

                    UIManager.OpenScreen(ScreenType.PopupScreen, popupArgs);
                }
                else
                CollectResources(droneId);
            }
            else if (isTheSameSelected && droneState == DroneState.AvailableToSend)
            {
                // A second tap on a drone that can be sent sends it.
                CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.SendDrone);
                // If the current mine holds less than this drone can carry, a story check is
                // queued. During the push-drone tutorial step, it clears the highlight and selects
                // the nearest other mine that has resources.
                if (_droneController.MineInfo != null &&
                    (_droneController.MineInfo.MinedCount.CurrentValue < _droneController.GetDroneSettings(droneId).Capacity))
                {
                    CommandsStreams.Main.OnNext<string, string, Action<bool>>("StoryController.EventCheckCurrentStory", "tutor_04_learn_technology",
                                                "04_041_map_push_drone", (bool isCurrent) => {
                                                    if (isCurrent)
                                                    {
                                                        if (_droneItems.ContainsKey(_selectedId))
                                                        {
                                                            _droneItems[_selectedId].ResetSelection();
                                                            _droneItems[_selectedId].GetComponent<TutorialButton>().Identifier = string.Empty;
                                                        }
                                                        SelectNearestAvailableMine(droneId);
                                                    }
                                                });

                    CommandsStreams.Main.OnNext(DroneScreenEvents.EVENT_SEND_DRONE, droneId);
                }
                else
                {
                    CommandsStreams.Main.OnNext(DroneScreenEvents.EVENT_SEND_DRONE, droneId);
                    // Otherwise, after sending, the selection jumps to the controller's best slot
                    // unless that slot is this drone.
                    var bestIndexToDroneSelecting = _droneController.GetBestIdToSelection();
                    if (bestIndexToDroneSelecting != droneId)
                        SelectDrone(bestIndexToDroneSelecting);
                }
                // Returning here keeps the same drone selected and skips the selection event.
                return;
            }

            // Moving to a different drone clears the old item's highlight and tutorial tag before
            // the new id is announced.
            if (_selectedId != droneId)
            {
                if (_droneItems.ContainsKey(_selectedId))
                {
                    _droneItems[_selectedId].ResetSelection();
                    _droneItems[_selectedId].GetComponent<TutorialButton>().Identifier = string.Empty;
                }
                CommandsStreams.Main.OnNext(DroneScreenEvents.EVENT_DRONE_SELECTED, droneId);
                _selectedId = droneId;
                // Only a bought drone that is idle and empty gets the Drone tutorial tag, after
                // which the story map interface refreshes.
                if (IsReadyForTutorial(droneId))
                {
                    _droneItems[_selectedId].GetComponent<TutorialButton>().Identifier = "Drone";
                    CommandsStreams.Main.OnNext("StoryController.EventRefreshInterfaceMap");
                }

                // No sound for the automatic selection made during Initialize.
                if (_initialized)
                    CommandsStreams.Main.OnNext("SoundManager.EventSoundAction", SoundManager.ActionE.DroneSelect);
            }
        }

        private bool IsReadyForTutorial(int droneId)
        {
            DroneInfo droneInfo = _droneController.GetDroneInfo(droneId);
            return _droneController.IsDroneBought(droneId) && droneInfo != null && !droneInfo.IsInFlight && !droneInfo.IsNeedUnload;
        }

        private void SelectNearestAvailableMine(int droneId)
        {
            var gloabePoints = ServerData.Storage.GetStorage().GlobePoints;
            ReactiveList<MineInfo> mines = UserInfo.GetUserInfo().Mines.Points;
            // Candidates exclude the screen's own mine (MineInfo is non-null on the only calling
            // path), destroyed or empty mines, and mines without a globe point in storage. The
            // closest by globe distance wins.
            MineInfo nearestMine = mines
                .Where(mine => mine.Id != _droneController.MineInfo.Id)
                .Where(mine => !mine.IsMineDestroyed)
                .Where(mine => mine.MinedCount.CurrentValue > 0)
                .Where(mine => gloabePoints.ContainsKey(mine.GlobePointId))
                .OrderBy(mine => gloabePoints[mine.GlobePointId].Distance)
                .FirstOrDefault();
                
            
            // With no candidate, nothing is selected.
            if (nearestMine != null)
                CommandsStreams.Main.OnNext("GlobeUIController.EventSelectMinePoint", nearestMine.Id);
        }

        private static void CollectResources(int droneId)
        {
            DroneCollectCommand droneCollectCommand  = new DroneCollectCommand(droneId);
            // The collect command goes to the server; the local update event then makes this list
            // re-read its items and re-announce the current selection.
            CommandsStreams.Main.OnNext("AuthServerBehaviour.sendCommand", (GameCommandBase)droneCollectCommand);
            CommandsStreams.Main.OnNext("DronesServerInformations.Updated");
        }

        public void Initialize(DroneController droneController)
        {
            _initialized = false;
            _droneController = droneController;
            _container.Clear();
            // Slot ids run from 1 to DroneSlotsCount; for example, 3 slots give [1, 2, 3] before
            // sorting.
            var range = Enumerable.Range(1, droneController.DroneSlotsCount).ToList();
            range.Sort((slotA, slotB) => Compare(droneController, slotA, slotB));
            _container.FillWithItems(range, InitializeItem);
            // Earlier subscriptions are dropped, so repeated Initialize calls don't stack
            // handlers.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable();
            // The update event is subscribed twice: once to re-announce the selection to the
            // panels, and once to refresh every item.
            _subscriptions.Add(CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", OnDronesUpdated));
            _subscriptions.Add(CommandsStreams.Main.Subscribe(DroneScreenEvents.EVENT_SELECT_DRONE, (Callback<int>)SelectDrone));
            _subscriptions.Add(CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", UpdateDroneItems));
            // Each slot's state stream updates only its own item.
            foreach (KeyValuePair<int, DroneItem> kvp in _droneItems)
            {
                int droneSlotId = kvp.Key;
                UnityBehavior<DroneState> droneState = droneController.GetDroneState(droneSlotId);
                _subscriptions.Add(droneState
                                      .Subscribe(newState => OnUpdateDroneState(droneSlotId, newState)));
                kvp.Value.ResetSelection();
            }
            // With all highlights cleared and no id selected, the next selection always counts as
            // a change.
            _selectedId = -1;
            // With a reward point, nothing is preselected. Otherwise the controller's best slot is
            // selected, which runs OnDroneSelected while _initialized is still false.
            if (droneController.RewardPoint == null)
            {
                var bestIndexToDroneSelecting = droneController.GetBestIdToSelection();
                _droneItems[bestIndexToDroneSelecting].Select();
            }
            _initialized = true;
            StoryController.HardReset();
        }

        private void UpdateDroneItems()
        {
            foreach (KeyValuePair<int, DroneItem> pair in _droneItems)
            {
                DroneSettings droneSettings = _droneController.GetDroneSettings(pair.Key);
                // Settings are read by dictionary key and the rest by the item's DroneId; both are
                // the same slot id.
                int droneId = pair.Value.DroneId;
                DroneInfo droneInfo = _droneController.GetDroneInfo(droneId);
                DroneState droneState = _droneController.GetDroneState(droneId).CurrentValue;
                pair.Value.UpdateDroneItem(droneSettings);
                pair.Value.UpdateInformation(droneInfo, droneState);
            }
        }

        /// <summary>
        /// Called as Compare(dc, first, second) from the sort, so slotB is the sort's first slot.
        /// Slots with drone info come before those without, higher level first; equal levels and
        /// slots without info keep ascending slot order. For example, slot 1 at level 1, slot 2
        /// without info and slot 3 at level 2 sort to 3, 1, 2.
        /// </summary>
        private static int Compare(DroneController droneController, int slotB, int slotA)
        {
            DroneInfo droneA = droneController.GetDroneInfo(slotA);
            DroneInfo droneB = droneController.GetDroneInfo(slotB);
            if (droneA != null && droneB != null)
            {
                if (droneA.Level == droneB.Level)
                {
                    return slotB.CompareTo(slotA);
                }
                return droneA.Level.CompareTo(droneB.Level);
            }
            if (droneA != null)
            {
                return 1;
            }
            if (droneB != null)
            {
                return -1;
            }
            return slotB.CompareTo(slotA);
        }

        private void SelectDrone(int droneId)
        {
            if (_droneItems.ContainsKey(_selectedId))
            {
                _droneItems[_selectedId].ResetSelection();
            }
            // Select runs OnDroneSelected through the item callback. Passing the slot that is
            // already selected and ready to send therefore sends it, as a second tap would.
            _droneItems[droneId].Select();
        }

        private void OnDronesUpdated()
        {
            // Re-publishes the current id so the panels reload drone info after server data
            // changes.
            CommandsStreams.Main.OnNext(DroneScreenEvents.EVENT_DRONE_SELECTED, _selectedId);
        }

        private void OnUpdateDroneState(int droneId, DroneState newState)
        {
            DroneInfo droneInfo = _droneController.GetDroneInfo(droneId);
            _droneItems[droneId].UpdateInformation(droneInfo, newState);
        }

        private void OnDisable()
        {
            // Once disabled, the list ignores events until Initialize runs again.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _initialized = false;
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
            _initialized = false;
        }

        private void InitializeItem(int droneId, GameObject item)
        {
            DroneItem droneItem = item.GetComponent<DroneItem>();

            DroneState  droneState  = _droneController.GetDroneState(droneId).CurrentValue;
            DroneInfo   droneInfo   = _droneController.GetDroneInfo(droneId);
            DroneSettings droneSettings = _droneController.GetDroneSettings(droneId);

            droneItem.Initialize(droneId, droneState, droneInfo, droneSettings, OnDroneSelected);
            _droneItems[droneId] = droneItem;

        }
    }
}
