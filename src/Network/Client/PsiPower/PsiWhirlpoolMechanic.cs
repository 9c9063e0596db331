/*
 * Spawns a whirlpool at the psi power's target. Both Activate overloads store the psi power and
 * load the prefab by resource path. They then create the object through SpawnManager with a
 * callback, which reads the target when it runs. The player overload sets the player as owner,
 * scales Dps by the multiplier and registers the object on the player's layer. The unit overload
 * passes no owner and zero Dps, so Whirlpool.MadeDamage does nothing, and it does not register the
 * object with Game.
 */
using Network.AI;
using static ServerData.Item.Psi;
using UnityEngine;

namespace Network.Client.PsiPower
{
    public class PsiWhirlpoolMechanic : PsiPowerMechanic
    {
        private readonly int _itemId;
        private readonly string _whirlpoolPrefab;
        private readonly PsiPropertiesWhirlpool _psiPropertiesWhirlpool;
        /// <summary>
        /// This field is shared across calls, so the latest Activate decides which target a pending
        /// callback reads.
        /// </summary>
        private PsiPower _psiPower;

        public PsiWhirlpoolMechanic(int itemId, string whirlpoolPrefab, PsiPropertiesWhirlpool whirlpool)
        {
            _itemId = itemId;
            _whirlpoolPrefab = whirlpoolPrefab;
            _psiPropertiesWhirlpool = whirlpool;
        }

        public override void Activate(Player player, PsiPower psiPower, float damageModificator)
        {
            _psiPower = psiPower;
            var prefab = Resources.Load<GameObject>(_whirlpoolPrefab);
            SpawnManager.Create(prefab, gameObject => OnCreateWhirlpool(player, gameObject, damageModificator), false);
        }

        private void OnCreateWhirlpool(Player player, GameObject whirlpoolGameObject, float damageModificator)
        {
            var target = _psiPower.Target;
            var whirlpool = whirlpoolGameObject.GetComponent<Whirlpool>();
            whirlpoolGameObject.transform.position = target;
            // Passing false makes this instance the simulating one that deals damage, not a view.
            whirlpool.Init(_itemId, player, (float)_psiPropertiesWhirlpool.Duration.TotalSeconds, _psiPropertiesWhirlpool.Radius,
                _psiPropertiesWhirlpool.Dps * damageModificator, false);
            // The spawn layer is taken from the player's unit game object.
            Game.SpawnObject(player.CurrentUnit.gameObject.layer, whirlpool);
        }

        public override void Activate(Unit unit, PsiPower psiPower)
        {
            _psiPower = psiPower;
            var prefab = Resources.Load<GameObject>(_whirlpoolPrefab);
            SpawnManager.Create(prefab, gameObject => OnCreateWhirlpool(unit, gameObject), false);

        }

        private void OnCreateWhirlpool(Unit unit, GameObject whirlpoolGameObject)
        {
            var target = _psiPower.Target;
            var whirlpool = whirlpoolGameObject.GetComponent<Whirlpool>();
            whirlpoolGameObject.transform.position = target;
            whirlpool.Init(_itemId, null, (float)_psiPropertiesWhirlpool.Duration.TotalSeconds, _psiPropertiesWhirlpool.Radius, 0, false);
        }
    }
}
