/*
 * Base for remote behaviours whose logic lives in UpdateLogic; Unity's per-frame Update simply
 * calls it.
 */
using Network.AI;
using UnityEngine.Networking;

namespace Balance.Gameplay
{
	public abstract class AutotestableRemoteBehaviour<T> : RemoteBehaviour<T>, IUpdatable, IHasUpdate
		where T : NetworkBehaviour
	{
		public abstract void UpdateLogic();

		protected virtual void Start()
		{
		}

		protected void Update()
		{
			UpdateLogic();
		}
	}
}
