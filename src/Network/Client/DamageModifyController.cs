using System;
using System.Collections.Generic;
using Network.Client.DamageModifiers;
using ServerData;

namespace Network.Client
{
    /// <summary>
    /// Runs the hits a player takes through the damage modifiers: bot damage bonuses, armor
    /// against unit fractions and the PVP damage reduction.
    /// </summary>
    public class DamageModifyController : IDisposable
    {
        private readonly List<IDamageModifier> _modifiers = new List<IDamageModifier>
        {
            new BotDamage(),
            new ArmorReduceTargetedDamage(),
            new ReducePvpDamage()
        };

        public DamageModifyController(Player target, Game game, Storage storage)
        {
            foreach (var modifier in _modifiers)
            {
                modifier.Initialize(target, game, storage);
            }
        }

        /// <summary>
        /// Returns whether a modifier changed the damage; skipData tells whether the hit should
        /// then go unshown.
        /// </summary>
        public bool Modify(HpData data, Player owner, ref bool skipData)
        {
            var damage = data.Damage;
            foreach (var modifier in _modifiers)
            {
                modifier.Modify(data, owner, ref skipData);
            }
            return data.Damage != damage;
        }

        public void Dispose()
        {
            foreach (var modifier in _modifiers)
            {
                modifier.Dispose();
            }
            _modifiers.Clear();
        }
    }
}
