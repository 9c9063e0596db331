/*
 * Shows the map image and size of the current scheduled PvP and a countdown to the next fight.
 * UpdateMap reads the map and the remaining time and records the game time of that reading. It
 * runs on enable and whenever the application pauses or regains focus. Each frame the countdown is
 * derived from that reading and the game time elapsed since. When the time runs out, the map is
 * reloaded and EVENT_PVP_MAP_UPDATED is published.
 */
using System;
using Assets.Scripts.Common;
using JetBrains.Annotations;
using ServerData;
using ServerSide.Time;
using Tools;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.FightPrepare
{
    public class PvpMapView : MonoBehaviour
    {
        public const string REMAIN_TEXT_PHRASE = "RemainPvpTime";
        public const string SIZE_TEMPLATE = "{0} x {0}";

        public const string EVENT_PVP_MAP_UPDATED = "PvpMapView.EventPvpMapUpdated";

        [SerializeField] private MissionInfoImage _image;
        [SerializeField] private SetPhrase _size;
        [SerializeField] private SetPhrase _remainHours;
        [SerializeField] private SetPhrase _remainMinutes;
        [SerializeField] private SetPhrase _remainSeconds;
        

        private TimeSpan _remainTime;
        private float _showMapTime;
        private PvpSizes _pvpMap;

        private void OnEnable()
        {
            UpdateMap();
            UpdateTime();
        }

        private void Update()
        {
            // Time left is the stored remaining seconds minus the game time since UpdateMap. For
            // example, 90 s stored and 30 s elapsed leave 60 s, so the labels update; at 0 or
            // below the map is reloaded, which resets the baseline.
            if (_remainTime.TotalSeconds - (GameTime.Time - _showMapTime) > 0)
            {
                UpdateTime();
            }
            else
            {
                UpdateMap();
                CommandsStreams.Main.OnNext(EVENT_PVP_MAP_UPDATED);
            }
        }

        private void UpdateMap()
        {
            _pvpMap = PvpUtils.GetPvpMap();
            _remainTime = PvpUtils.GetRemainTime();
            _showMapTime = GameTime.Time;
            var sprite = AtlasManager.Load(_pvpMap.Image);
            _image.SetSprite(sprite, false);
            // The size label is optional and is only filled when assigned.
            if (_size != null)
                _size.UpdatePhrase(_pvpMap.Size);
        }

        private void OnApplicationPause(bool pause)
        {
            UpdateMap();
        }

        private void OnApplicationFocus(bool focusStatus)
        {
            UpdateMap();
        }

        private void UpdateTime()
        {
            var showTime = TimeSpan.FromSeconds(GameTime.Time - _showMapTime);
            var remainTime = _remainTime.Subtract(showTime);
            
            // Hours show only from one full hour, minutes only when non-zero, and seconds only
            // below one minute. For example, 1 h 0 m 20 s shows the hours alone.
            _remainHours.gameObject.SetActive((int)remainTime.TotalHours > 0);
            _remainHours.UpdatePhrase((int)remainTime.TotalHours);
            _remainMinutes.gameObject.SetActive(remainTime.Minutes > 0);
            _remainMinutes.UpdatePhrase(remainTime.Minutes);
            _remainSeconds.gameObject.SetActive(remainTime.Minutes == 0 && (int)remainTime.TotalHours == 0);
            _remainSeconds.UpdatePhrase(remainTime.Seconds);
        }

        [UsedImplicitly]
        public void OnInfoButtonClick()
        {
            UIManager.OpenScreen(ScreenType.PvpMapInfoPopup, Utils.WrapToContext(_pvpMap), false);
        }
    }
}
