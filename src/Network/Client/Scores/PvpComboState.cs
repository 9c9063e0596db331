/*
 * Holds a per-player combo score as observable values. Kills add score up to MaxComboPoints and
 * turn IsActive on when the score crosses StartComboPoints. UpdateLogic decays the score over real
 * time, at a speed that depends on IsActive. Decay pauses for set delays after reaching a combo or
 * after the last hit. IsActive turns off once the score falls below the threshold.
 */
using Assets.Scripts.Common;
using Network.AI;
using ServerSide.Time;
using UnityEngine;
using Yarx.Subjects;

namespace Network.Client.Scores
{
    public class PvpComboState : IUpdatable
    {
        public const float DEFAULT_COMBO_MODIFIER = 1f;
        public const float ACTIVE_COMBO_MODIFIER = 2f;

        public PvpComboState()
        {
            _pvpSettings = ServerData.Storage.GetStorage().PvpSettings;
            CurrentScore = new UnityBehavior<float>(0);
            IsActive = new UnityBehavior<bool>(false);
        }

        public UnityBehavior<float> CurrentScore { get; private set; }
        public UnityBehavior<bool> IsActive { get; private set; }

        private readonly ServerData.PvpSettings _pvpSettings;

        /// <summary>
        /// Starting these at float.MinValue means neither delay check blocks decay until a combo is
        /// reached or a hit is recorded.
        /// </summary>
        private float _reachComboTime = float.MinValue;
        private float _lastHitTime = float.MinValue;
        /// <summary>
        /// Because this starts at float.MinValue, the first UpdateLogic period is enormous. Unless
        /// a delay check returns first, the decay clamps the score to 0.
        /// </summary>
        private float _lastUpdateTime = float.MinValue;

        public void OnKill(float comboScore)
        {
            var newCurrentScore = Mathf.Min(_pvpSettings.MaxComboPoints, CurrentScore.CurrentValue + comboScore);
            // Activation happens only on a crossing. For example, a threshold of 10 with score 8
            // plus 5 gives 13 and activates.
            var shouldUpdateActive = !IsActiveCombo(CurrentScore.CurrentValue) && IsActiveCombo(newCurrentScore);
            if (shouldUpdateActive)
            {
                IsActive.OnNext(true);
                _reachComboTime = GameTime.RealTime;
            }
            // IsActive is published before the new score.
            CurrentScore.OnNext(newCurrentScore);
        }

        public void OnHit()
        {
            _lastHitTime = GameTime.RealTime;
        }

        private bool IsActiveCombo(float score)
        {
            return score >= _pvpSettings.StartComboPoints;
        }

        public void UpdateLogic()
        {
            var updatePeriod = GameTime.RealTime - _lastUpdateTime;
            _lastUpdateTime = GameTime.RealTime;

            // For example, a combo reached at 20 with a delay of 3 decays nothing until 23.
            if (GameTime.RealTime < _reachComboTime + _pvpSettings.DelayDecreasingOnReachCombo)
            {
                return;
            }

            if (GameTime.RealTime < _lastHitTime + _pvpSettings.DelayDecreasingAfterHit)
            {
                return;
            }

            var modifierSpeed = IsActive.CurrentValue ? _pvpSettings.DecreaseSpeedWithCombo : _pvpSettings.DecreaseSpeedWithoutCombo;
            // For example, a speed of 2 over a 0.5 s period removes 1 point, and the score never
            // goes below 0.
            var deltaScore = modifierSpeed * updatePeriod;
            var newCurrentScore = Mathf.Max(0, CurrentScore.CurrentValue - deltaScore);
            CurrentScore.OnNext(newCurrentScore);

            var shouldBeActive = IsActiveCombo(newCurrentScore);
            // IsActive is published only when its value changes.
            if (IsActive.CurrentValue != shouldBeActive)
            {
                IsActive.OnNext(shouldBeActive);
            }
        }
    }
}
