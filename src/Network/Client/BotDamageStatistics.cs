/*
 * Adds up the damage dealt to a bot and counts how many distinct ids dealt it. ToJson reports both
 * totals.
 */
using System.Collections.Generic;

namespace Network.Client
{
    public sealed class BotDamageStatistics
    {
        public int Count { get; private set; }
        public int Damage { get; private set; }
        private readonly HashSet<string> _damageOwnerIds = new HashSet<string>();

        public void AddDamage(int damage, string id)
        {
            Damage += damage;

            // A repeated id still adds its damage but does not raise Count. A null id is counted
            // once, like any other value.
            if (!_damageOwnerIds.Contains(id))
            {
                _damageOwnerIds.Add(id);
                Count++;
            }
        }

        public Dictionary<string, object> ToJson()
        {
            return new Dictionary<string, object>
            {
                {"count", Count},
                {"damage", Damage}
            };
        }
    }
}
