/*
 * Counts down match time in seconds and broadcasts it as TimerData with overtime, warning and
 * extra-time flags. Update's result tells the caller when a whole second has been crossed.
 */
using ServerData;
using UnityEngine;

namespace Network {
    public class Timer {
        public Timer(PvpSizes pvpSize, ILocalGame localGame) {
            // Without pvp sizes the timer lasts one second, with no overtime, warning or extra
            // time.
            if (pvpSize == null) {
                _duration = 1;
                _timer = _duration;
                return;
            }
            var pvpSettings = pvpSize.Storage.PvpSettings;
            _overtime = pvpSettings.Overtime;
            _duration = localGame.GetDuration();
            _additionalTime = pvpSettings.AdditionalTime;
            _timer = _duration;
            _warningTime = pvpSettings.WarningTime; 
        }
        #region fields
        float _timer;
        float _duration;
        float _overtime;
        float _warningTime;

        bool _isAdditionalTime;
        float _additionalTime;

        #endregion

        public bool Update(float deltaTime) {

            var newTimer = _timer - deltaTime;
            // The (int) cast truncates: 10.2 to 9.9 gives true, but 0.5 to -0.3 both become 0 and
            // give false.
            var hasChanges = (int)newTimer != (int)_timer;
            _timer = newTimer;
            return hasChanges;
        }

        public void Send(Game game) {

            var overtimeFlag = _timer <= _overtime && _overtime > 0;
            // Rounds up and never goes below zero, e.g. 9.1 shows 10.
            var intTimer = Mathf.Max((int)Mathf.Ceil(_timer), 0);
            var showWarning = _warningTime > 0 && _timer < _warningTime;
            game.Broadcast(TimerData.MsgType, TimerData.Create(intTimer, overtimeFlag, showWarning, _isAdditionalTime));
        }

        public void AddAdditionalTime() {
            _isAdditionalTime = true;
            _timer += _additionalTime;
        }

        public float GetAmount()
        {
            // Remaining fraction of the duration, e.g. 30 of 60 gives 0.5; extra time can push it
            // above 1.
            return _timer / _duration;
        }

        public bool CanAddAdditionalTime() {
            return !_isAdditionalTime && _additionalTime > 0;
        }

        public bool IsOver() {
            return _timer <= 0;
        }
    }
}
