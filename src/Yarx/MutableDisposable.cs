using System;

namespace Yarx
{
	/// <summary>
	/// Holds a mutable disposable refrence and disposes it upon .Dispose being called.
	/// </summary>
	public class MutableDisposable : IDisposable
	{
		private readonly object _lock = new object();
		private IDisposable _disposable;
		private bool _disposed;

		/// <summary>
		/// Holds the disposable refrence.
		/// </summary>
		public IDisposable Disposable
		{
			get => _disposable;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				var shouldDispose = false;

				lock (_lock)
				{
					// Read under the lock so a concurrent Dispose cannot slip between check and
					// assignment.
					shouldDispose = _disposed;

					if (!_disposed)
					{
						if (_disposable != null)
						{
							_disposable.Dispose();
						}

						_disposable = value;
					}
				}

				// This runs outside the lock. A value assigned after Dispose is disposed at once
				// instead of being held.
				if (shouldDispose)
				{
					value.Dispose();
				}
			}
		}

		/// <summary>
		/// Disposes the held disposable once.
		/// </summary>
		public void Dispose()
		{
			lock (_lock)
			{
				if (!_disposed)
				{
					_disposed = true;

					if (Disposable != null)
					{
						Disposable.Dispose();
						_disposable = null;
					}
				}
			}
		}
	}
}
