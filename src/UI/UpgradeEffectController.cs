/*
 * Plays an effect by adding a prefab item to a container each time a squad is upgraded or created
 * after a barrack unit has been selected. Disabling drops the subscriptions and clears the
 * container.
 */
using Assets.Scripts.Common;
using ServerSide;
using UnityEngine;
using Yarx;

namespace UI
{
    public class UpgradeEffectController : MonoBehaviour
    {
        [SerializeField]
        private ContainerManager _effectContainer;

        private System.IDisposable _itemSubscription;

        private CompositeDisposable _itemUpgradeSubscription;

        private void OnEnable()
        {
            _itemSubscription = CommandsStreams.Main.Subscribe<SquadInfo>("BarrackUnitItem.Selected", OnSelected);
        }

        /// <summary>
        /// Each selection replaces the previous upgrade subscriptions, so each event is handled
        /// once; the selected squad itself is not used.
        /// </summary>
        private void OnSelected(SquadInfo itemInfo)
        {
            Utils.DisposeAndSetNull(ref _itemUpgradeSubscription);

            _itemUpgradeSubscription = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe("BaseDefenceBarrack.SquadUpgraded", OnUpgraded),
                CommandsStreams.Main.Subscribe("BaseDefenceBarrack.SquadCreated", OnUpgraded),
            };
        }

        private void OnUpgraded()
        {
            _effectContainer.AddPrefabItem();
        }

        private void OnDisable()
        {
            Utils.DisposeAndSetNull(ref _itemSubscription);
            Utils.DisposeAndSetNull(ref _itemUpgradeSubscription);
            _effectContainer.Clear();
        }
    }
}
