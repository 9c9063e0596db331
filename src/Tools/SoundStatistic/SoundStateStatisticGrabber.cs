/*
 * Reports how long sound output stayed on headphones or on the speaker. Awake subscribes, for the
 * component's lifetime, to headphone state changes and to application collapse events. On each
 * real state change it sends a statistic for the state that just ended, with the difference of two
 * unix timestamps, then caches the new state and time. The first change instead sends the new
 * state with duration zero. When the app collapses, the current state's time so far is sent and
 * the cache is left as it was.
 */
using ServerSide.Commands;
using UnityEngine;
using Yarx.Extentions;
using Yarx.Subjects;

namespace Tools.SoundStatistic {
    public class SoundStateStatisticGrabber : MonoBehaviour
    {
        private const string HEADPHONES_STATE_NAME = "headphones";
        private const string SPEAKER_STATE_NAME = "speaker";
        /// <summary>
        /// Null until the first state change; OnApplicationCollapse uses this to send nothing
        /// before then.
        /// </summary>
        private bool? _currentState;
        private int _lastUpdateTime;
        private bool _isFirstUpdate = true;


        private void Awake()
        {
            CommandsStreams.Main
                .Subscribe<HeadphonesDetectorPlugin.HeadphonesStateMessage>(
                    "HeadphonesStateReceiver.StateChanged", OnStateChanged)
                .WhileAlive(this);
            CommandsStreams.Main.Subscribe<bool>("ApplicationCollapseListener.EventApplicationCollapsing",
                    OnApplicationCollapse)
                .WhileAlive(this);
        }

        private void OnStateChanged(HeadphonesDetectorPlugin.HeadphonesStateMessage newState)
        {
            // Repeats of the current state are dropped; the first message always passes because
            // the cache starts null.
            if (newState.State == _currentState)
            {
                return;
            }

            SendStatisticAndUpdateCache(newState);
        }

        private string ConvertBoolToState(bool state)
        {
            return state ? HEADPHONES_STATE_NAME : SPEAKER_STATE_NAME;
        }

        private void SendStatisticAndUpdateCache(HeadphonesDetectorPlugin.HeadphonesStateMessage state)
        {
            // The timestamp is taken once, so the sent duration and the cached time agree.
            var unixUpdateTime = (int) Assets.Scripts.Common.Utils.GetUnixTimeStampUtc(System.DateTime.UtcNow);

            //Блок ниже выполняется только однажды при первом изменении
            if (_isFirstUpdate)
            {
                SendStats(state.State, 0);
                _isFirstUpdate = false;
            }
            else
            {
                // This duration belongs to the state just ended, so it is sent with that state's
                // name.
                SendStats((bool) _currentState, unixUpdateTime - _lastUpdateTime);
            }

            _currentState = state.State;
            _lastUpdateTime = unixUpdateTime;
        }

        private void SendStats(bool state, int duration)
        {
            var stateName = ConvertBoolToState(state);
            var command = new SoundStateStatisticCommand(stateName, duration);
            // Statistics go out as a GameCommandBase on the stream read by
            // AuthServerBehaviour.sendCommand.
            CommandsStreams.Main.OnNext<GameCommandBase>("AuthServerBehaviour.sendCommand", command);
        }

        private void OnApplicationCollapse(bool isCollapsing)
        {
            if (!isCollapsing || _currentState == null)
            {
                return;
            }

            var unixUpdateTime = (int) Assets.Scripts.Common.Utils.GetUnixTimeStampUtc(System.DateTime.UtcNow);
            // The cached time is not moved, so the next state change reports the full span since
            // the last change, including the part sent here.
            SendStats((bool) _currentState, unixUpdateTime - _lastUpdateTime);
        }
    }
}
