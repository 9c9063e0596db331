/*
 * Component exposing a serialized RangeShootAction, which GetAction returns as-is.
 */
namespace Network.AI
{
	public class RangeShootActionDescription : ActionDescription
    {
		public RangeShootAction Description;

		public override ActionBase GetAction()
		{
			return Description;
		}
	}
}
