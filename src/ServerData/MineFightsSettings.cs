/*
 * Holds the global mine fight settings read from parsed JSON: an attack probability and its
 * maximum, a cooldown, a mines attack percentage, a minimum buyout price and a terror type id.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Newtonsoft.Json;

namespace ServerData
{
    public class MineFightsSettings : ContentEntity
    {
        public Storage Storage;

        public readonly int Id;

        public readonly float AttackProbality;

        public readonly int Cooldown;

        public readonly float MinesAttackMaxPercent;

        public readonly float AttackProbalityMax;

        private readonly int _Type;

        public readonly int MinBuyoutPrice;


        public MineFightsSettings(Storage storage, Dictionary<string, object> data)
        {
            Storage = storage;
            var g = new JsonUtils.GetValues(null, data);
            g.Get(out Id, "id", default(int));
            g.Get(out AttackProbality, "attackProbality", default(float));
            g.Get(out Cooldown, "cooldown", default(int));
            g.Get(out MinesAttackMaxPercent, "minesAttackMaxPercent", default(float));
            g.Get(out AttackProbalityMax, "attackProbalityMax", default(float));
            g.Get(out _Type, "type", default(int));
            g.Get(out MinBuyoutPrice, "minBuyoutPrice", default(int));
        }

        /// <summary>
        /// Looked up in Storage.TerrorTypes on every read. MineFights reads its Modifiers and
        /// PsiPotential through this property to scale bots.
        /// </summary>
        public TerrorType Type
        {
            get
            {
                return GetFrom(Storage.TerrorTypes, _Type, "Type");
            }
        }
    }
}
