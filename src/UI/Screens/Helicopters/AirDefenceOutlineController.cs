/*
 * Turns a highlight effect on the object on or off according to whether the air defence can be
 * upgraded or evolved. The state is recomputed on enable, on every "UserInfo.MoneyUpdated" event
 * and on every air defence selection, and the subscriptions are disposed on disable.
 */
using System;
using Assets.Scripts.Common;
using ServerData;
using Yarx;
using Yarx.Subjects;
using UnityEngine;

namespace UI.Screens.Helicopters
{
    public class AirDefenceOutlineController : MonoBehaviour
    {
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// State values passed to Utils.SetHighlightEffect: the first when an upgrade or evolution
        /// is affordable, the second otherwise.
        /// </summary>
        [SerializeField]
        private int _upgradableState = 2;
        [SerializeField]
        private int _inactiveState = 1;

        private readonly AirDefenceProvider _airDefenceProvider = new AirDefenceProvider();

        // Public Methods
        public void OnEnable()
        {
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("UserInfo.MoneyUpdated", TryUpdateOutline),
                CommandsStreams.Main.Subscribe<AirDefense>("AirDefenceScreen.OnSelect", _ => TryUpdateOutline())
            };

            TryUpdateOutline();
        }

        // Private Methods
        private void TryUpdateOutline()
        {
            var state = AirDefenceState.Get(_airDefenceProvider);
            // Only CanBuyNext and EnoughEvoMoney highlight. Missing money, missing technology and
            // MaxUpgraded all use the inactive state.
            var shouldHighlight = state == HelicoptersScreen.State.CanBuyNext
                || state == HelicoptersScreen.State.EnoughEvoMoney;

            Utils.SetHighlightEffect(gameObject, shouldHighlight ? _upgradableState : _inactiveState);
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
