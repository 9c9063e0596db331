using System;

namespace Common.Scheduler
{
	/// <summary>
	/// Dispose cancels the action through the disposable the scheduler hands over in Initialize; an
	/// action disposed before that is cancelled as soon as it is handed over.
	/// </summary>
	public abstract class AbstractScheduledAction : IScheduledAction
	{
		#region Fields

		private IDisposable _disposableAction;
		private bool _disposed;

		#endregion

		#region Properties

		public Action Action { get; private set; }

		#endregion

		#region  Constructors

		protected AbstractScheduledAction(Action action)
		{
			Action = action;
		}

		#endregion

		#region Public Methods

		public void Initialize(IDisposable disposableAction)
		{
			if (_disposed)
			{
				disposableAction.Dispose();
				return;
			}

			_disposableAction = disposableAction;
		}

		public void Dispose()
		{
			_disposed = true;

			if (_disposableAction != null)
			{
				_disposableAction.Dispose();
				_disposableAction = null;
			}
		}

		#endregion
	}
}
