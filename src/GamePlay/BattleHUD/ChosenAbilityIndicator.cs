/*
 * Shows a countdown image for a chosen ability on server game time. On data, start is now plus the
 * delay and finish is start plus the duration. Update shows the object once start passes, drains
 * the fill from 1 to 0 and hides the object after finish. For example, at time 100 with delay 2
 * and duration 5, it appears after 102, shows 0.5 at 104.5 and hides after 107.
 */
using Assets.Scripts.Common;
using Network;
using UnityEngine;
using UnityEngine.UI;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay.BattleHUD
{
    public class ChosenAbilityIndicator : MonoBehaviour
    {
        [SerializeField] private Image _image;
        private Yarx.CompositeDisposable _subscriptions;

        /// <summary>
        /// True from receiving ability data until the finish time passes; Update does nothing
        /// otherwise.
        /// </summary>
        private bool _isActivated;
        private float _startTime;
        private float _duration;
        private float _finishTime;

        private void Start()
        {
            Utils.SetVisible(gameObject, false);
            _subscriptions = new Yarx.CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ChosenAbilityData>("Connector.chosenAbility",
                OnChosenAbilityData));
        }

        private void OnChosenAbilityData(ChosenAbilityData data)
        {
            _duration = data.Duration;
            // The delay is added to the current game time, so the start is absolute.
            _startTime = ServerSide.Time.GameTime.Time + data.StartDelay;
            _finishTime = _startTime + _duration;
            _isActivated = true;
        }

        private void Update()
        {
            if (_isActivated)
            {
                if (!Utils.IsVisible(gameObject) && ServerSide.Time.GameTime.Time > _startTime)
                {
                    Utils.SetVisible(gameObject, true);
                }
                if (ServerSide.Time.GameTime.Time > _finishTime)
                {
                    _isActivated = false;
                    Utils.SetVisible(gameObject, false);
                }
                else
                {
                    // Before start the ratio exceeds 1, and Clamp01 holds it at a full fill while
                    // the object is still hidden.
                    _image.fillAmount = Mathf.Clamp01((_finishTime - ServerSide.Time.GameTime.Time)/_duration);
                }
            }
        }

        private void OnDestroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
