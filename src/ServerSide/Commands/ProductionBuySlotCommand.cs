/*
 * Command for buying a production slot. Its event name, "productionBuySlot", is given both to the
 * base constructor and to CommandEvent.
 */
using UnityEngine;
using ServerSide.Handlers;

namespace ServerSide.Commands
{
	public class ProductionBuySlotCommand : GameCommandBase
	{
		public const string EVENT = "productionBuySlot";
		
		public ProductionBuySlotCommand()
			: base(EVENT)
		{}

		public override string CommandEvent { get { return EVENT; } }
	}
}
