/*
 * Base for cut-scene states: subclasses supply Init and the per-frame Update(deltaTime), get their
 * IStateController through the constructor, and may override Dispose, which does nothing by
 * default.
 */
using System;

namespace GamePlay.CutScenes
{
	public abstract class AbstractState : IState, IDisposable
	{
        public abstract void Init();

        public abstract void Update(float deltaTime);

		protected AbstractState(IStateController stateController)
		{
			StateController = stateController;
		}

		protected IStateController StateController { get; private set; }

		public virtual void Dispose() {}
    }
}
