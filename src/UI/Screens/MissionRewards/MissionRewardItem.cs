/*
 * Reward entry that fades in its count over _showingTime seconds of game time, then fires the
 * "isShown" trigger and broadcasts EVENT_ITEM_SHOWN. A start requested while the object is
 * inactive is deferred to OnEnable, and ForceShow skips the fade.
 */
using System.Collections;
using ServerSide;
using UnityEngine;
using Time = ServerSide.Time;

namespace UI.Screens.MissionRewards
{
    public class MissionRewardItem : RewardItemBase
    {
        public const string EVENT_ITEM_SHOWN = "MissionRewardItem.onItemShown";

        [SerializeField] private float _showingTime = 0.3f;
        [SerializeField] private CanvasGroup _canvasGroup;
        private bool _startCalculationOnEnable;

        public void ForceShow()
        {
            StopAllCoroutines();

            _rewardValue.text = Reward.RewardCount.ToString();
            _animator.SetTrigger("isShown");
            _canvasGroup.alpha = 1;

            // Clears any deferred start so a later enable doesn't replay the fade over the shown
            // value.
            _startCalculationOnEnable = false;
        }

        public void StartMoneyCalculation()
        {
            if (isActiveAndEnabled)
            {
                StartCoroutine(ShowMoneyCalculation());
            }
            else
            {
                // Coroutines can't run on an inactive object, so the request is remembered and
                // replayed in OnEnable.
                _startCalculationOnEnable = true;
            }
        }

        private void OnEnable()
        {
            if (_startCalculationOnEnable)
            {
                // Reset before retrying so each deferred request starts the fade only once.
                _startCalculationOnEnable = false;
                StartMoneyCalculation();
            }
        }

        private IEnumerator ShowMoneyCalculation()
        {
            _canvasGroup.alpha = 0;
            _rewardValue.text = Reward.RewardCount.ToString();
            
            var currentTime = 0f;
            while (currentTime < _showingTime)
            {
                currentTime += Time.GameTime.DeltaTime;
                // Mathf.Lerp clamps its fraction, so the last frame ends at alpha 1 even if time
                // overshoots.
                _canvasGroup.alpha = Mathf.Lerp(0, 1, currentTime/_showingTime);

                yield return null;
            }
            
            _animator.SetTrigger("isShown");
            CommandsStreams.Main.OnNext(EVENT_ITEM_SHOWN);
        }
    }
}
