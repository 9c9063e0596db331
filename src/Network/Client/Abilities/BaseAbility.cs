/*
 * Base for per-player abilities; by default UpdateLogic does nothing.
 */
using Network.AI;

namespace Network.Client.Abilities
{
	public abstract class BaseAbility : IHasUpdate
	{
		public virtual void UpdateLogic(Player player)
		{ }
	}
}
