/*
 * Tracks a weapon property that moves from InitialValue toward TargetValue as accumulated shoot
 * time grows. SetNextValue picks a random goal, and on each tick UpdateLogic ramps ShootDuration
 * toward that goal in real time. Once nothing has written ShootDuration for COOLDOWN_TIMEOUT
 * seconds, UpdateLogic decays it back toward zero. GetValue and GetAbsoluteValue both read the
 * fraction ShootDuration / ChangeDuration.
 */
using Network.AI;
using ServerSide.Time;
using System;
using UnityEngine;

namespace Network
{
    public class WeaponDynamicProperty : IUpdatable
    {
        const float COOLDOWN_TIMEOUT = 0.1f;

        public readonly float InitialValue;
        public readonly float TargetValue;
        public readonly float ChangeDuration;
        public readonly float CoolingDuration;

        public float NextValue { get; private set; }

        public float _absoluteValue;

        public WeaponDynamicProperty(float initialValue, float targetValue, ServerData.PropertyChangeInfo.ChangeInfo data) : this(initialValue, targetValue, data.Duration, data.CoolingDuration)
        {

        }

        public WeaponDynamicProperty(float initialValue, float targetValue, float duration, float cooling)
        {
            InitialValue = initialValue;
            TargetValue = targetValue;
            ChangeDuration = duration;
            CoolingDuration = cooling;
        }

        public WeaponDynamicProperty(float absoluteValue, float initialValue, float targetValue, ServerData.PropertyChangeInfo.ChangeInfo data) : this(initialValue, targetValue, data.Duration, data.CoolingDuration)
        {
            _absoluteValue = absoluteValue;
            
        }

        float _shootDuration = 0;
        float _cooldownDelay = 0;
        /// <summary>
        /// The setter clamps to [0, ChangeDuration] and restarts the cooldown delay, so every
        /// write, including each ramp step in UpdateLogic, postpones decay.
        /// </summary>
        public float ShootDuration { get => _shootDuration;
            set {
                _shootDuration = Mathf.Clamp(value, 0, ChangeDuration);
                _cooldownDelay = 0;
            }
        }

        public void SetNextValue()
        {
            NextValue = ChangeDuration * UnityEngine.Random.Range(InitialValue, TargetValue);
            ShootDuration = 0;
        }

        #region IUpdatable
        public void UpdateLogic()
        {
            _cooldownDelay += GameTime.DeltaTime;
            if (_cooldownDelay > COOLDOWN_TIMEOUT) {
                // This rate drains a full ChangeDuration in CoolingDuration seconds:
                // ChangeDuration 2 and CoolingDuration 4 give 0.5 per second. A non-positive
                // cooling drains at 1 per second.
                float cooldown = CoolingDuration > 0 ? ChangeDuration / CoolingDuration : 1;
                _shootDuration = Mathf.Max(0, _shootDuration - GameTime.DeltaTime * cooldown);
            }

            if (NextValue > ShootDuration) {
                ShootDuration += GameTime.DeltaTime;
                // The ramp ends at the goal or at the cap. Setting NextValue to 0 stops further
                // ramping until SetNextValue runs again.
                if (NextValue <= ShootDuration || ShootDuration >= ChangeDuration) {
                    ShootDuration = NextValue;
                    NextValue = 0;
                }
            }

        }
        #endregion

        public float GetValue()
        {
            float t = ChangeDuration > 0 ? ShootDuration / ChangeDuration : 1;
            return Mathf.Lerp(InitialValue, TargetValue, t);
        }

        public float GetAbsoluteValue()
        {
            // Unlike GetValue, this returns 0 rather than the end value when ChangeDuration is not
            // positive.
            return ChangeDuration > 0 ? ShootDuration / ChangeDuration * _absoluteValue : 0;
        }
    }
}
