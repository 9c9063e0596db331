/*
 * Shows one helicopter stat as a numeric delta and a two-value progress bar scaled by MaxValue.
 */
using UI.Screens.Common;
using UI.Screens.PlayerProfile;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    [RequireComponent(typeof(DeltaProgressbar))]
    [RequireComponent(typeof(DeltaValue))]
    public class HelicopterStatRow : MonoBehaviour
    {
        private DeltaValue _deltaValue;
        private DeltaProgressbar _progressbar;

        public float MaxValue { get; set; }

        private void Awake()
        {
            _deltaValue = GetComponent<DeltaValue>();
            _progressbar = GetComponent<DeltaProgressbar>();
        }

        public void UpdateView(float equippedValue, float selectedValue)
        {
            if (_deltaValue != null)
            {
                _deltaValue.UpdateView(equippedValue, selectedValue);
            }

            if (_progressbar != null)
            {
                // MaxValue defaults to 0 and must be set first. For example, MaxValue 40 with
                // values 20 and 40 gives bar fractions of 0.5 and 1.
                _progressbar.SetValue(equippedValue / MaxValue, selectedValue / MaxValue);
            }
        }
    }
}
