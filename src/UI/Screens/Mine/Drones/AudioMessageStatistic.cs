/*
 * Reports playback of one audio message to the server as "start" and "end" events. Update sends
 * "start" when the clip begins playing and "end" when it stops. The two flags make the events
 * alternate, one per transition. Initialize must be called first, since Update does nothing until
 * it has fetched the AudioSource. Quitting or destroying while playing sends a final "end".
 */
using Assets.Scripts.ServerSide.Commands;
using ServerSide.Commands;
using UnityEngine;

namespace UI.Screens.Mine.Drones
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioMessageStatistic : MonoBehaviour
    {
        private AudioSource _audioSource;
        private bool _stopSended;
        private bool _startSended;
        private string _messageId;

        public void Initialize(string messageId)
        {
            _messageId = messageId;
            _audioSource = GetComponent<AudioSource>();

            // предотвращаем отправку стата
            _stopSended = true;

            // если уже играет, то отправляем start
            if (_audioSource.isPlaying && _audioSource.clip != null)
            {
                SendStat(true);
            }
        }

        private void SendStat(bool isStart)
        {
            string eventName = isStart ? "start" : "end";
            // Position as a fraction of the clip: 15 s into a 60 s clip gives 0.25.
            float time = _audioSource.time/_audioSource.clip.length;

            var command = new AudioMessageStatCommand(_messageId, eventName, time)
            {
                OnSuccess = data => {/* nop */},
                OnError = Debug.LogError
            };

            CommandsStreams.Main.OnNext(EventNames.AuthServerBehaviour.SendCommandSync, command);

            // After a start only the stop flag is clear, so Update sends end once playback stops.
            // After an end only the start flag is clear, so replaying sends start again.
            _startSended = isStart;
            _stopSended = !isStart;
            
            Debug.LogFormat("Send Audio Statistic. Event : {0}, Time : {1}", eventName, time);
        }

        void OnApplicationQuit()
        {
            // Playback still running at quit is reported as ended at its current position.
            if(_audioSource != null && _audioSource.clip != null && _audioSource.isPlaying)
            {
                SendStat(false);
            }
        }

        void OnDestroy()
        {
            bool hasClip = (_audioSource != null && _audioSource.clip != null);

            if(hasClip && _audioSource.isPlaying)
            {
                // предотвращаем повторную отсылку
                _stopSended = true;
                SendStat(false);
            }
        }

        void Update()
        {
            if (_audioSource == null || _audioSource.clip == null)
            {
                return;
            }

            // Before Initialize, or while the clip is missing, the early return above keeps both
            // checks from running.
            if (!_startSended && _audioSource.isPlaying)
            {
                SendStat(true);
            }

            if(!_stopSended && !_audioSource.isPlaying)
            {
                SendStat(false);
            }
        }
    }
}
