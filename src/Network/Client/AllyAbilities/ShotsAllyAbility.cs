using Assets.Scripts.Common;
using GamePlay;
using ResourceManagment;
using ServerData;
using UnityEngine;

namespace Network.Client.AllyAbilities
{
    /// <summary>
    /// Each attack loads and spawns a bullet, and the FireShot animator event then launches the
    /// bullet prepared most recently.
    /// </summary>
    public class ShotsAllyAbility : AttackingAllyAbility
    {
        private Bullet _currentBullet;
        
        public ShotsAllyAbility(object context, Item.Companion companionInfo, AI.Bot bot, System.Action callback)
            : base(context, companionInfo, bot, callback) { }

        protected override int AttacksNumber => Companion.AbilityTypeAsShots().Count;
        protected override float AttacksInterval => Companion.AbilityTypeAsShots().ShotsInterval;
        protected override string AnimatorEvent => "FireShot";
        protected override float ExitTime => Companion.AbilityTypeAsShots().ExitTime;

        public override void OnAnimatorEvent(AI.Bot ally, string name)
        {
            // Runs the base first, so on the last shot the exit timer is armed before Shoot.
            base.OnAnimatorEvent(ally, name);

            if (name == AnimatorEvent)
            {
                Shoot(ally);
            }
        }

        protected override void Attack(AI.Bot ally)
        {
            base.Attack(ally);

            PrepareShoot(ally);
        }

        private void PrepareShoot(Player ally)
        {
            ally.CurrentUnit.SetAnimatorTrigger("Fire");
            
            var bulletGameObject = ResourceManagerExt.LoadResource<GameObject>(Companion.AbilityTypeAsShots().Prefab);
            // Spawning may finish later, so _currentBullet can still be empty when FireShot arrives.
            SpawnManager.Create(bulletGameObject, obj => InitBullet(ally, obj));
        }

        private void InitBullet(Player ally, GameObject bulletGameObject)
        {
            var unit = ally.CurrentUnit;
            var position = unit.RightHand.transform.position;
            
            bulletGameObject.transform.position = position;
            bulletGameObject.layer = unit.gameObject.layer;
            _currentBullet = bulletGameObject.GetComponent<Bullet>();
            
            SetBulletParams(ally, _currentBullet, position);

            // Without a target the bullet is placed and configured but never initialized with a
            // direction.
            if (HasTarget)
            {
                var direction = GetDirection(ally, position, unit);
                _currentBullet.Init(position, direction, ally.Timestamp, ally.Id);
            }
        }

        private void Shoot(Player player)
        {
            if (_currentBullet != null)
            {
                Game.SpawnObject(player.CurrentUnit.gameObject.layer, _currentBullet);
                _currentBullet = null;
            }
        }

        private void SetBulletParams(Player player, Bullet bullet, Vector3 position)
        {
            bullet.Type = WeaponKinds.None;
            bullet.DamageType = Companion.AbilityTypeAsShots().DamageType;
            // Zero-based shot index. Attack has already decremented the counter, so with Count 3
            // the first shot gives 3 - (2 + 1) = 0.
            bullet.Counter = AttacksNumber - (AttacksCounter + 1);
            bullet.ProjectilesCount = 999999; // так как 0 означает что мы не хотим чтоб враг умер, а здесь хотим, поэтому ставим какое-то большое число
            bullet.ForcePosition = position;
            bullet.GroupId = (int)player.Group;
            bullet.VelocityModifier = 1f;
            bullet.ByAbility = true;
        }

        private Vector3 GetDirection(Player player, Vector3 handPosition, Unit unit)
        {
            // Если таргеты есть, то всегда сначала берем таргета из айма, а потом уже если его нет, то с тем, которого отправил сервер.
            var target = Consumable.Grenade.GetTarget(player, TargetUnitId, float.MaxValue);
            // When a target exists and no aim target is found, the stored chest position is used,
            // so the shot still aims at the target.
            if (HasTarget)
            {
                if (target != null)
                {
                    // Целимся в грудь бота игрока, но так как bullet летит из руки бота, то нужно чуть-чуть осместь прицел внутри бота, чтоб убивала именно критом
                    target += TargetChestPosition - TargetTransform.position;
                }
                else
                {
                    // Если у нас таргет есть, но бот его не видит, то мы его так же убиваем, между руки и цели
                    target = TargetChestPosition;
                }
            }

            return (target == null
                ? unit.TargetRay.direction
                : (target.Value - handPosition).normalized);
        }
    }
}
