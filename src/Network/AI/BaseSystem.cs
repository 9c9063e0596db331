/*
 * Abstract base for systems driven through Start, repeated UpdateLogic calls, then Stop.
 */
namespace Network.AI
{
	public abstract class BaseSystem : IUpdatable, IHasUpdate
	{
		public abstract void Start();

		public abstract void UpdateLogic();

		public abstract void Stop();
	}
}
