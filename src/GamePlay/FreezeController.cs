/*
 * Keeps a stasis timer for one freezable target. Stasis grenade explosions from the server stream
 * push its end time later. Each UpdateLogic call compares that end time with Time.time and freezes
 * or unfreezes the target only when the state changes. Dispose ends the subscription.
 */
using Yarx;
using Yarx.Subjects;
using Network.AI;
using Network.Client;
using ServerData;
using UnityEngine;
using Assets.Scripts.Common;

namespace GamePlay
{
    public class FreezeController : IUpdatable
    {
        readonly IFreezable _freezable;
        CompositeDisposable _subscriptions;
        float _stasisEndTime;

        public bool IsFreezed { get; set; }

        public FreezeController(IFreezable freezable)
        {
            _freezable = freezable;
            _subscriptions = new CompositeDisposable
            {
                CommandsStreams.Server.Subscribe<Item, global::Network.Client.Player>
                (
                    "StasisGrenade.EventStasisGrenadeExplosion",
                    OnStatisGrenadExplosion
                )
            };
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        void OnStatisGrenadExplosion(Item item, global::Network.Client.Player player)
        {
            // Explosions with no player, or from another game layer, are ignored.
            if( player == null || player.GameLayer != _freezable.GameLayer ) { return; }

            if (_freezable.ShouldBeFreezed(player.Group, player.Id))
            {
                var stasis = item.TypeAsBattle().PropertiesAsStasis();
                // Overlapping explosions stack. With Time.time 10, an end of 12 and duration 5,
                // the end becomes max(15, 17) = 17. An expired end of 3 gives max(15, 8) = 15.
                _stasisEndTime = Mathf.Max(Time.time + stasis.Duration, _stasisEndTime + stasis.Duration);
            }
        }

        public void UpdateLogic()
        {
            UpdateFreezeState(_stasisEndTime > Time.time);
        }

        void UpdateFreezeState(bool isAffectedByAnyField)
        {
            // Freeze and UnFreeze run once per transition rather than every frame, with IsFreezed
            // holding the current state.
            var shouldFreeze = !IsFreezed && isAffectedByAnyField;
            if (shouldFreeze)
            {
                IsFreezed = true;
                _freezable.Freeze();
                return;
            }

            var shouldUnfreeze = IsFreezed && !isAffectedByAnyField;
            if (shouldUnfreeze)
            {
                IsFreezed = false;
                _freezable.UnFreeze();
            }
        }
    }
}
