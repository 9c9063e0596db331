/*
 * When a combo becomes active, plays the Show animation and requests the double-points sound;
 * deactivation is ignored. The subscription exists only while the component is enabled.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace GamePlay.BattleHUD
{
    public class ComboStateIndicator : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        private Yarx.CompositeDisposable _subscriptions;

        public void OnEnable()
        {
            _subscriptions = new Yarx.CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<bool>("PvpComboView.onComboStateChanged", OnComboStateChanged)
            };
        }

        private void OnComboStateChanged(bool isComboActive)
        {
            if (isComboActive)
            {
                _animator.SetTrigger("Show");
                // The sound is requested through the event stream by name rather than played
                // directly.
                CommandsStreams.Main.OnNext<string>("SoundManager.EventSound", "OnPvpDoublePoints");
            }
        }
        
        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
