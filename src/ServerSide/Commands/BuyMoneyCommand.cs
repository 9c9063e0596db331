/*
 * Builds the "buyMoney" request from a string-to-integer dictionary; CommandBase's ToAmf turns it
 * into a nested AMF array keyed by the same strings.
 */
using System.Collections.Generic;

namespace ServerSide.Commands
{
    public class BuyMoneyCommand : GameCommandBase
    {
        public const string EVENT = "buyMoney";

        public BuyMoneyCommand(Dictionary<string, int> values) : base(EVENT)
        {
            Values = values;
        }

        public override string CommandEvent => EVENT;

        [AmfProperty("values")]
        public Dictionary<string, int> Values { get; private set; }
    }
}
