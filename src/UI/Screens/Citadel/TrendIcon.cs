/*
 * Trend arrow that shows the positive image, the negative image, or neither for None.
 */
using UnityEngine;

namespace UI.Screens.Citadel
{
    public class TrendIcon : MonoBehaviour
    {
        public enum TrendType
        {
            None,
            Positive,
            Negative
        }

        [SerializeField]
        private GameObject _positiveImage;
        [SerializeField]
        private GameObject _negativeImage;

        public void SetTrend(TrendType trendType)
        {
            // Both images are set on every call, so changing the trend never leaves both showing.
            _positiveImage.SetActive(trendType == TrendType.Positive);
            _negativeImage.SetActive(trendType == TrendType.Negative);
        }
    }
}
