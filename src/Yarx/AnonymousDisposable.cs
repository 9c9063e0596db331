using System;

namespace Yarx
{
	/// <summary>
	/// Represents an Action-based disposable.
	/// </summary>
	internal sealed class AnonymousDisposable : IDisposable
    {
		/// <summary>
		/// Gets an empty disposable instance that does not have any operation.
		/// </summary>
		public static IDisposable Noop = new AnonymousDisposable(delegate { });

		/// <summary>
		/// Constructs a new disposable with the given action used for disposal.
		/// </summary>
		/// <param name="dispose">Disposal action which will be run upon calling Dispose.</param>
		public AnonymousDisposable(Action dispose)
		{
			if (dispose == null)
				throw new ArgumentNullException("dispose");

			_dispose = dispose;
		}

		private Action _dispose;


		/// <summary>
		/// Calls the disposal action if and only if the current instance hasn't been disposed yet.
		/// </summary>
		public void Dispose()
		{
			//NOTE: This implementation also dissallows double dispose.

			var _isDisposed = this._isDisposed;

			if (_isDisposed) return;

			// The flag is set before the action runs, so a Dispose call made from inside the
			// action returns at once instead of running it twice.
			this._isDisposed = !_isDisposed;

			_dispose.Invoke();

			// Releases whatever the action captured.
			this._dispose = null;
		}

		private bool _isDisposed;
	}
}
