/*
 * Drives the hangar drone's animation and highlight from whether any of the user's drones carry
 * resources. It subscribes to drone data updates while enabled and also applies the current state
 * once on enable, so the visuals match before the first update arrives.
 */
using Assets.Scripts.Common;
using ServerSide;
using Yarx;
using Object = UnityEngine.Object;

namespace UI.Screens.Mine.Drones
{
    public class HangarDrone : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Animator _animator;
        
        [UnityEngine.SerializeField]
        private int _disableHightlightValue;
        
        [UnityEngine.SerializeField]
        private int _enableHightlightValue = 2;

        private CompositeDisposable _subscriptions;

        private void OnDronesUpdated()
        {
            var userInfo = UserInfo.GetUserInfo();
            var isFull = userInfo.Drones.HasDronesWithResources();
            ShowFlightEffect(isFull);
            // The highlight is applied on every drone update, together with the full or empty
            // animator trigger.
            gameObject.SetHighlightEffect(isFull ? _enableHightlightValue : _disableHightlightValue, true, true);
        }

        private void ShowFlightEffect(bool isFull)
        {
            _animator.SetTrigger(isFull ? "full" : "empty");
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("DronesServerInformations.Updated", OnDronesUpdated)
            };
            // Applies the current state right away instead of waiting for the next server update.
            OnDronesUpdated();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
