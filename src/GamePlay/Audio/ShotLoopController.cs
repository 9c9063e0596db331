/*
 * Keeps a looping shot sound going while Start keeps being called, and Update stops it once no
 * call has come for the break time. It also follows game pause: a pause notification from the main
 * command stream is stored, and the next Update pauses or resumes the source. Dispose releases
 * that subscription.
 */
using System;

using Yarx;

using UnityEngine;
using Assets.Scripts.Common;

namespace GamePlay.Audio
{
    public class ShotLoopController : IDisposable
    {
        private float _endLoopTime;
        private readonly float _loopBreakTime;
        private readonly AudioSource _shotSource;
        private CompositeDisposable _subscriptions;

        private bool _isPaused;
        private bool _shotPaused;

        public ShotLoopController(AudioSource source, float loopBreakTime)
        {
            _loopBreakTime = loopBreakTime;
            _shotSource = source;

            // Notifications 
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe("PauseController.PauseStateChanged", new Yarx.Subjects.Callback<bool>(OnPauseStateChanged)));
        }

        public bool IsPlaying
        {
            get { return _shotSource.isPlaying; }
        }

        private void OnPauseStateChanged(bool isPaused)
        {
            _isPaused = isPaused;
        }

        /// <summary>
        /// Each Update does at most one thing: resume, pause, or the time-out check. In a frame
        /// where a pause change is applied, the time-out is not checked.
        /// </summary>
        public void Update()
        {
            if (_shotPaused && !_isPaused)
            {
                _shotPaused = false;
                _shotSource.UnPause();
                return;
            }

            if (_isPaused && !_shotPaused)
            {
                _shotSource.Pause();
                _shotPaused = true;
                return;
            }

            if (_shotSource.isPlaying && ServerSide.Time.GameTime.Time > _endLoopTime)
            {
                Stop();
            }
        }

        public void Start()
        {
            if (_shotSource.isPlaying == false)
            {
                _shotSource.loop = true;
                _shotSource.PlayRestricted();
            }

            // Each call pushes the deadline forward. Example: a break time of 0.2 with calls every
            // 0.1 s keeps the loop running.
            _endLoopTime = ServerSide.Time.GameTime.Time + _loopBreakTime;
        }

        public void Stop()
        {
            _shotSource.loop = false;
            _shotSource.StopRestricted();
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
