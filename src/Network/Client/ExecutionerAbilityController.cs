/*
 * Runs the executioner ability for one player on each UpdateLogic call. A timer counts down by
 * GameTime.DeltaTime, and each time it expires every enemy unit in range takes a hit of the
 * configured Damage, marked as executioner damage.
 */
using GamePlay;
using ServerData;
using ServerSide.Time;
using UnityEngine;

namespace Network.Client
{
    /// <summary>
    /// The executioner ability of a player: every Period seconds a lightning deals Damage to each
    /// living enemy within Radius of the player's unit.
    /// </summary>
    public class ExecutionerAbilityController
    {
        private readonly Player _player;
        private readonly Game _game;
        private readonly ExecutionerAbilitySettings _settings;
        private float _timer;

        public ExecutionerAbilityController(Player player, Game game, ExecutionerAbilitySettings settings)
        {
            _player = player;
            _game = game;
            _settings = settings;
            // Starting at a full Period puts the first strike one period after creation.
            _timer = settings.Period;
        }

        public void UpdateLogic()
        {
            // The timer does not advance while the player is dead or has no unit.
            if (!_player.Alive || _player.CurrentUnit == null)
            {
                return;
            }

            _timer -= GameTime.DeltaTime;
            if (_timer > 0)
            {
                return;
            }
            // Adding keeps the overshoot: with Period 2 and a frame that takes the timer to -0.05,
            // the next strike comes 1.95 s later.
            _timer += _settings.Period;

            var position = _player.CurrentUnit.transform.position;
            // ToArray takes a copy, so the loop does not iterate Players itself while hits are
            // dealt.
            foreach (var target in _game.Players.ToArray())
            {
                // A target exactly at Radius is still hit.
                if (target.Group == _player.Group || !target.Alive || target.CurrentUnit == null
                    || Vector3.Distance(target.CurrentUnit.transform.position, position) > _settings.Radius)
                {
                    continue;
                }

                var damage = new Damage(DamageTypeCode.Physical, Grenade.TypeE.None, BodyParts.None, _settings.Damage, 0);
                var data = HpData.Create(target.FullHealth, _settings.Damage, damage, target.Health, _player.Id, target.Id, -1, target.Type);
                data.IsExecutionerAbilityDamage = true;
                target.Hit(data);
            }
        }
    }
}
