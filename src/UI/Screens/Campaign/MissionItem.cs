/*
 * Campaign list entry that shows a mission's title and stars. Clicking it broadcasts its mission,
 * and a selection broadcast turns its highlight on when the selected mission equals its own.
 */
using System.Collections.Generic;
using ServerData;
using Assets.Scripts.Common;
using UnityEngine;
using UnityEngine.UI;
using Yarx;

namespace UI.Screens.Campaign
{
    public class MissionItem : MonoBehaviour
    {
        public const string EVENT_CLICK = "MissionInfo.eventClick";
        public Image Image;
        public Text Title;
        public List<Image> Stars;
        public GameObject Selected;
        public Color FillColor;
        public Color EmptyColor;

        private Mission _mission;
        private CompositeDisposable _subscriptions;

        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<Mission>(CampaignMenu.EVENT_SELECT_MISSION, OnSelectMission));
        }

        public void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnSelectMission(Mission mission)
        {
            // Every item receives each broadcast, so items holding another mission turn their
            // highlight off.
            Selected.SetActive(_mission == mission);
        }

        internal void Init(CampaignAdapter.MissionData data)
        {
            _mission = data.MissionItem;
            // A null mission keeps the previous title and star colours.
            if (_mission == null)
                return;
            Title.text = _mission.Title;

            int counter = 0;
            foreach (var star in Stars)
            {
                // Fills the first data.Stars images: with three images and 2 stars, counters 1 and
                // 2 are filled and 3 stays empty.
                star.color = ++counter <= data.Stars ? FillColor : EmptyColor;
            }
        }

        public void OnClick()
        {
            CommandsStreams.Main.OnNext(EVENT_CLICK, _mission);
        }
    }
}
