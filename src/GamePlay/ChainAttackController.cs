/*
 * Spawns the chain attack visual for its own unit. In Awake it subscribes to chain attack events
 * and caches the sibling Unit. For each event whose OwnerId equals that unit's Id, it takes a
 * pooled ChainAttackEffect from the prefab and initialises it with the event data. The
 * subscription is released in Dispose, which OnDestroy calls.
 */
using Network;
using UnityEngine;
using Yarx;
using Utils = Assets.Scripts.Common.Utils;

namespace GamePlay
{
    public class ChainAttackController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _effectPrefab;

        private CompositeDisposable _subscriptions;

        private Unit _unit;

        private void Awake()
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ChainAttackData>("Connector.EventChainAttack", OnChainAttackData));
            _unit = this.GetComponent<Unit>();
        }

        private void OnChainAttackData(ChainAttackData data)
        {
            if (_unit != null && _unit.Id == data.OwnerId)
            {
                SharedPool.Instance.Get<ChainAttackEffect>(_effectPrefab).Init(data);
            }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        private void OnDestroy()
        {
            Dispose();
        }
    }
}
