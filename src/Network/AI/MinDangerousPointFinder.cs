/*
 * Picks the position with the least danger along the blue group's movement path. Positions are
 * given as normalized values that PlayerMovementManager turns into world points. Each sample is
 * scored by the DangerZoneMeter fetched once at construction.
 */
using GamePlay;
using UnityEngine;

namespace Network.AI
{
    public struct DangerPoint
    {
        public float Angle;
        public float Value;

        public DangerPoint(float angle, float value)
        {
            Angle = angle;
            Value = value;
        }
    }

    public class MinDangerousPointFinder
    {
        private readonly DangerZoneMeter _dangerZoneMeter;
        private readonly float _coverThreshold = 0.1f;

        public MinDangerousPointFinder(float coverThreshold)
        {
            _coverThreshold = coverThreshold;
            _dangerZoneMeter = DangerZoneMeter.Get();
        }

        public float FindBestPoint(float currentAmount, float bestTargetAmount)
        {
            var point = GetMinDangerPointInRange(currentAmount, bestTargetAmount);

            // A score within ten epsilons of zero counts as safe.
            bool foundSafePoint = point.Value <= Mathf.Epsilon * 10;
            if (foundSafePoint)
            {
                return point.Angle;
            }

            // If the scan from the target toward the current value finds nothing safe, the whole
            // path is scanned from -1 + threshold up to 1 - threshold. The least dangerous sample
            // is returned even when it is not safe.
            var upperLimit = 1 - _coverThreshold;
            var lowerLimit = -1 + _coverThreshold;

            return GetMinDangerPointInRange(upperLimit, lowerLimit).Angle;
        }

        private DangerPoint GetMinDangerPointInRange(float currentAmount, float targetAmount)
        {
            // Steps from targetAmount toward currentAmount by half the threshold, without sampling
            // currentAmount itself, and stops at the first safe sample. Example: threshold 0.2,
            // current 0.5 and target -0.1 sample -0.1, 0.0 and so on up to 0.4. Equal inputs give
            // Mathf.Sign(0) = 1 and no samples, so the result keeps float.MaxValue and
            // FindBestPoint falls back to the full scan.
            var startAmount = targetAmount;
            var sign = Mathf.Sign(currentAmount - startAmount);
            var modifier = sign * _coverThreshold / 2;
            var bestOption = new DangerPoint(float.MaxValue, float.MaxValue);
            while (sign > 0 ? startAmount < currentAmount : startAmount > currentAmount)
            {
                Vector3 pos = PlayerMovementManager.Get(Groups.Blue).GetPositionByNormalizedValue(startAmount);
                var danger = _dangerZoneMeter.Measure(pos);
                if (bestOption.Value > danger)
                {
                    bestOption.Value = danger;
                    bestOption.Angle = startAmount;
                }
                if (danger <= Mathf.Epsilon * 10)
                {
                    return bestOption;    
                }
                startAmount += modifier;
            }

            return bestOption;
        }
    }
}
