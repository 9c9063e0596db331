/*
 * Pushes the camera back while the player unit is stunned. A stun event picks a camera setting by
 * stun type and records the stun's timing. Apply then adds an offset to the camera distance: it
 * ramps up over the roll-out, holds, and ramps down over the return before the stun ends.
 */
using ServerSide.Time;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Subjects;

namespace GamePlay
{
    public class StunCameraController : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;
        /// <summary>
        /// Zero means no stun has been seen yet, and Apply passes the distance through unchanged.
        /// </summary>
        private int _stunType = 0;
        private float _startTime;
        private float _stunDuration;
        private BattleSettings.StunCameraSetting _setting;
        private float _returnBeginTime;
        private float _finishTime;
        private float _rollOutFinishTime;

        private void Start()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<int, Unit>(
                    "Unit.EventStunStateChange",
                    new Callback<int, Unit>(OnStunStateChange)
                )
            };

            var storage = Storage.GetStorage();
            // Every stun type uses this one stun duration from storage.
            _stunDuration = storage.FightSettings.StunDuration;
        }

        public void OnDestroy()
        {
            Assets.Scripts.Common.Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnStunStateChange(int stun, Unit unit)
        {
            var player = Unit.GetPlayerUnit();
            // Events about other units are ignored.
            if (player == null || player.Id != unit.Id) return;

            var settings = BattleManager.GetBattleSettings();
            _setting = settings.StunCameraSettings.Find(cameraSetting => cameraSetting.StunType == stun);
            // An unmatched type leaves the setting null, and Apply then passes the distance
            // through.
            if (_setting == null) return;

            _stunType = stun;

            _startTime = GameTime.Time;
            _rollOutFinishTime = _startTime + _setting.RollOutDuration;
            _returnBeginTime = _finishTime - _setting.ReturnDuration;
            _finishTime = _startTime + _stunDuration;
        }

        public float Apply(float distance)
        {
            if (_stunType == 0)
            {
                // Нет стана.
                return distance;
            }

            var time = GameTime.Time;

            if (time >= _finishTime)
            {
                // Закончился стан.
                return distance;
            }

            if (_setting == null)
            {
                return distance;
            }

            var amount = _setting.Distance;

            // Roll-out ramps from 0 to the full distance. With a 0.5 s roll-out, 0.25 s after the
            // start gives half. The duration checks also keep the division from using zero.
            if (time <= _rollOutFinishTime && _setting.RollOutDuration > 0)
            {
                // Накат камеры.
                amount = Mathf.Lerp(0, _setting.Distance, (time - _startTime) / _setting.RollOutDuration);
            }
            else if (time >= _returnBeginTime && _setting.ReturnDuration > 0)
            {
                // Возврат камеры.
                amount = Mathf.Lerp(0, _setting.Distance, (_finishTime - time) / _setting.ReturnDuration);
            }

            // Between the two ramps the full setting distance is added.
            return distance + amount;
        }
    }
}
