/*
 * A game command sent under the event name "activateMine" that carries one mine id, written under
 * the AMF property name "mineId".
 */
using ServerData;

namespace ServerSide.Commands
{
	public class ActivateScaredMineCommand : GameCommandBase
	{
		public const string EVENT = "activateMine";

		public ActivateScaredMineCommand(int mineId) : base(EVENT)
		{
			MineId = mineId;
		}

		public override string CommandEvent
		{
			get
			{
				return EVENT;
			}
		}

		[AmfProperty("mineId")]
		public int MineId { get; private set; }
	}
}
