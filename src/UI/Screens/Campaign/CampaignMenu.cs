/*
 * Campaign mission list built on the virtual list. It gets the missions and the user from its
 * context, selects the first mission, and listens for item clicks. Each selection updates the
 * title, clears the rewards and broadcasts the selected mission so items can highlight themselves.
 * The confirm buttons validate the selection, then open the mission setup or mission prepare
 * screen, or a warning screen showing the error text.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;
using ServerData;
using ServerSide;
using UIExtension.Controllers;
using UnityEngine;
using UnityEngine.UI;
using Yarx;
using Yarx.Subjects;

namespace UI.Screens.Campaign
{
    internal class CampaignMenu : VirtualList, IInitWithContext
    {
        public const string EVENT_SELECT_MISSION = "CampaignMenu.selectMission";
        public Text TitleLabel;
        public Text TargetsLabel;
        public Transform RewardsPanel;
        public GameObject RewardPrefab;

        private CompositeDisposable _subscriptions;
        private Mission _selectedMission;
        private UserInfo _userInfo;
        private AuthServer _authServer;
        public void InitWithContext(object context)
        {
            // The auth server arrives through a callback on the main command stream and is stored
            // for this menu.
            CommandsStreams.Main.OnNext<System.Action<UnityBehavior<AuthServer>>>("AuthServerBehaviour.getServer", server => _authServer = server.CurrentValue);
            var list = context.GetFromContext<List<CampaignAdapter.MissionData>>();
            _userInfo = context.GetFromContext<UserInfo>();
            SetAdapter(new CampaignAdapter(list));
            // An empty list leaves no mission selected, so confirming shows the not-selected
            // warning.
            if (list.Count > 0)
            {
                OnMissionItemClick(list.First().MissionItem);
            }
        }

        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Mission>(
                MissionItem.EVENT_CLICK, OnMissionItemClick));
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnMissionItemClick(Mission mission)
        {
            _selectedMission = mission;
            TitleLabel.text = _selectedMission != null ? _selectedMission.Title : string.Empty;
            ClearRewardList();
            CommandsStreams.Main.OnNext(EVENT_SELECT_MISSION, _selectedMission);
        }

        private void ClearRewardList()
        {
            // The predicate accepts every child, so the panel is emptied.
            Utils.DestroyAllChilds(RewardsPanel, _ => true);
        }

        public void OnButtonConfirmClick()
        {
            // An empty string means the selection passed every check.
            var errorCode = GetMissionError();
            if (string.IsNullOrEmpty(errorCode))
            {
                // The target screen reads the user, the storage and the selected mission from this
                // context.
                var context = Utils.WrapToContext(_userInfo, Storage.GetStorage(), _selectedMission);
                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.MissionSetup, true, context);
            }
            else
            {
                var context = Utils.WrapToContext(errorCode);
                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.Warning, false, context);
            }
        }

        public void OnNewButtonConfirmClick()
        {
            var errorCode = GetMissionError();
            if (string.IsNullOrEmpty(errorCode))
            {
                var context = Utils.WrapToContext(_userInfo, Storage.GetStorage(), _selectedMission);                
                // Unlike OnButtonConfirmClick, this turns on the transition switcher before
                // opening mission prepare.
                CommandsStreams.Main.OnNext("TransitionWindowsSwitcher.SetState", true);
                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.MissionPrepare, true, context);
            }
            else
            {
                var context = Utils.WrapToContext(errorCode);
                CommandsStreams.Main.OnNext("UIManager.openScreenWithContext", ScreenType.Warning, false, context);
            }
        }

        private string GetMissionError()
        {
            // Checks run in order and the first failure wins: no selection, then minimum level,
            // then prerequisite mission.
            string errorCode = string.Empty;
            if (_selectedMission == null)
            {
                errorCode = GeneratorUtils.GetPhrase(Storage.GetStorage(), "missionIsntSelected");
            } else
            if (_userInfo.Level.CurrentValue < _selectedMission.LevelMin)
            {
                // With LevelMin 5 and a user at level 3, the minimum-level phrase is formatted
                // with 5.
                errorCode = string.Format(GeneratorUtils.GetPhrase(Storage.GetStorage(), "missionMinLevel"), _selectedMission.LevelMin);
            }
            else if (_selectedMission.PrevId != null &&
                     _userInfo.Missions.Find(item => item.Id == _selectedMission.PrevId.Id && item.FightIndex.CurrentValue > 0) == null)
            {
                // A prerequisite counts as done only when the user has that mission with a fight
                // index above 0.
                errorCode = GeneratorUtils.GetPhrase(Storage.GetStorage(), "missionIsntAvailable");
            }

            return errorCode;
        }

        protected override void UpdateItem(GameObject go, object data)
        {
            go.GetComponent<MissionItem>().Init(data as CampaignAdapter.MissionData);

            // Rebroadcasting the selection after binding lets a recycled item set its highlight
            // for the new data.
            CommandsStreams.Main.OnNext(EVENT_SELECT_MISSION, _selectedMission);
        }

        protected override void RepaintItem(GameObject item, float value)
        {
            // The virtual list supplies the value, which drives the item animator's Blend
            // parameter.
            item.GetComponent<Animator>().SetFloat("Blend", value);
        }
    }
}
